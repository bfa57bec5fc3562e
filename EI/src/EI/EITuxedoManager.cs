/*
 * Calls Tuxedo services through the ATMI wrapper, opening a separate connection for each
 * operation. Connect sets WSNADDR through tuxputenv and then calls tpinit, and each caller ends
 * the connection with tpterm. GetPartServer probes addresses in random order and returns the first
 * one that accepts a connection. CallService sends a CARRAY synchronously and returns the reply's
 * bytes, while CallServiceAsync posts the call with tpacall and returns its descriptor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using EI.Bea.Tuxedo.ATMI;
using AppContext = EI.Bea.Tuxedo.ATMI.AppContext;

namespace EI
{
    /// <summary>
    /// Tuxedo调用类：通过ATMI封装连接WSNADDR指定的服务器并调用服务。
    /// </summary>
    class EITuxedoManager
    {
        private static AppContext Connect(string wsnaddr)
        {
            // WSNADDR goes into the environment, so it must be set before tpinit; it applies to
            // whichever tpinit runs next in the process.
            Utils.tuxputenv("WSNADDR=" + wsnaddr);
            return AppContext.tpinit(null);
        }

        /// <summary>
        /// 随机获取一个活动的WSNADDR，连接失败的服务器被跳过
        /// </summary>
        public static string GetPartServer(List<string> serverAddrs)
        {
            // Works on a copy, so removing failed addresses leaves the caller's list unchanged.
            List<string> serverAddrsTemp = new List<string>(serverAddrs);
            Random random = new Random();
            // Each failure removes one address, so there are at most Count attempts; an empty list
            // throws at once.
            while (serverAddrsTemp.Count > 0)
            {
                int index = random.Next(serverAddrsTemp.Count);
                string wsnaddr = serverAddrsTemp[index];
                try
                {
                    EIManager.Instance.WriteLog(string.Format("{0}@{1}:Try connecting {2}", Thread.CurrentThread.ManagedThreadId, Process.GetCurrentProcess().Id, wsnaddr));
                    // This is only a probe: the connection is ended as soon as it opens.
                    Connect(wsnaddr).tpterm();
                    return wsnaddr;
                }
                catch (Exception e)
                {
                    EIManager.Instance.WriteLog(string.Format("{0}@{1}:tpinit failed. {2}", Thread.CurrentThread.ManagedThreadId, Process.GetCurrentProcess().Id, e.Message));
                    serverAddrsTemp.RemoveAt(index);
                }
            }
            string msg = "Can't connect to any application server.";
            Logger.Error(msg);
            throw new Exception(msg);
        }

        /// <summary>
        /// 服务调用：CARRAY缓冲区进，回复缓冲区的内容出
        /// </summary>
        public static byte[] CallService(string wsnaddr, string svc_name, byte[] buff)
        {
            AppContext context = null;
            try
            {
                context = Connect(wsnaddr);
                // Math.Max keeps the buffer at one byte or more, so an empty payload of 0 bytes
                // still gets a 1-byte CARRAY.
                using (TypedCArray input = new TypedCArray(Math.Max(buff.Length, 1)))
                {
                    input.PutBytes(buff);
                    // This is only a placeholder; tpcall replaces it through ref with the reply
                    // buffer.
                    TypedBuffer output = new TypedCArray(1);
                    try
                    {
                        context.tpcall(svc_name, input, ref output, 0);
                        // Assumes the reply is a CARRAY; any other type throws
                        // InvalidCastException, which the outer catch logs and wraps.
                        TypedCArray reply = (TypedCArray)output;
                        byte[] result = new byte[reply.GetLength()];
                        reply.GetBytes(result);
                        return result;
                    }
                    finally
                    {
                        // Disposes whatever buffer output refers to after the call, whether that
                        // is the placeholder or the reply.
                        output.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Call serivce [{0}] failed. WSNADDR is [{1}]. {2}", svc_name, wsnaddr, e.Message));
                // The original exception is kept as the inner exception.
                throw new ApplicationException(string.Format("Call serivce [{0}] failed. WSNADDR is [{1}]. {2}", svc_name, wsnaddr, e.Message), e);
            }
            finally
            {
                // context is null only when Connect failed, and then there is nothing to end.
                if (context != null)
                    context.tpterm();
            }
        }

        /// <summary>
        /// 异步调用服务，返回调用描述符
        /// </summary>
        public static int CallServiceAsync(string wsnaddr, string svc_name, byte[] buff)
        {
            // Connect is outside the try because, if tpinit fails, there is no context to end.
            AppContext context = Connect(wsnaddr);
            try
            {
                using (TypedCArray input = new TypedCArray(Math.Max(buff.Length, 1)))
                {
                    input.PutBytes(buff);
                    return context.tpacall(svc_name, input, 0).Descriptor;
                }
            }
            finally
            {
                context.tpterm();
            }
        }
    }
}
