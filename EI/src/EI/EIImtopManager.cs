/*
 * Wraps the native atmi.dll client functions and uses them for two jobs: finding a server address
 * that accepts a connection, and making a synchronous service call that sends a byte array and
 * returns the reply bytes. Both follow the same order: set the server address, call px_init, do
 * the work, then call px_term, so no session stays open between calls. Reply memory is allocated
 * by the library and must be copied into a managed array and released with px_free. Progress is
 * written to EIManager's log and failures to Logger before exceptions are thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace EI
{
    //动态库接口定义
    class ImtopInterop
    {
        /// <summary>
        /// 设置默认服务器
        /// </summary>
        /// <param name="ips">IP1:PORT1;IP2:PORT2...</param>
        /// <returns>0 成功, -1 失败</returns>
        [DllImport("atmi.dll", SetLastError = true)]
        public static extern int px_setsrvaddr([MarshalAs(UnmanagedType.LPStr)]string ips);

        /// <summary>
        /// 初始化内核
        /// </summary>
        /// <param name="i"></param>
        /// <returns>0 成功, -1 失败</returns>
        [DllImport("atmi.dll", SetLastError = true)]
        public static extern int px_init(Int32 i);

        /// <summary>
        /// 调用服务，服务输入为指针类型，输出为数据体和数据长度
        /// </summary>
        /// <param name="svc"></param>
        /// <param name="idata"></param>
        /// <param name="ilen"></param>
        /// <param name="odata"></param>
        /// <param name="olen"></param>
        /// <param name="appcode"></param>
        /// <param name="flags"></param>
        /// <returns>服务返回码（<0:失败，其他为服务返回码）</returns>
        [DllImport("atmi.dll", SetLastError = true)]
        public static extern int px_call([MarshalAs(UnmanagedType.LPStr)] string svc, IntPtr idata, Int32 ilen, out IntPtr odata, out Int32 olen, out Int32 appcode, Int32 flags);
        /// <summary>
        /// Overload that lets the runtime marshal the input as an ANSI string instead of taking a
        /// pinned buffer; the caller still passes ilen.
        /// </summary>
        [DllImport("atmi.dll", SetLastError = true)]
        public static extern int px_call([MarshalAs(UnmanagedType.LPStr)] string svc, [MarshalAs(UnmanagedType.LPStr)] string idata, Int32 ilen, out IntPtr odata, out Int32 olen, out Int32 appcode, Int32 flags);

        /// <summary>
        /// 调用服务
        /// </summary>
        /// <param name="svc"></param>
        /// <param name="idata"></param>
        /// <param name="ilen"></param>
        /// <param name="flags"></param>
        /// <returns>0 成功, -1 失败</returns>
        [DllImport("atmi.dll", SetLastError = true)]
        public static extern int px_acall([MarshalAs(UnmanagedType.LPStr)] string svc, IntPtr idata, Int32 ilen, Int32 flags);

        /// <summary>
        /// 释放内存
        /// </summary>
        /// <param name="idata"></param>
        /// <returns>0成功, -1 失败</returns>
        [DllImport("atmi.dll", SetLastError = true)]
        public static extern int px_free(IntPtr idata);

        /// <returns>0成功, -1 失败</returns>
        [DllImport("atmi.dll", SetLastError = true)]
        public static extern int px_term();

        /// <param name="pxerrno"></param>
        /// <returns>pxerrno对应的描述信息</returns>
        [DllImport("atmi.dll", SetLastError = true)]
        public static extern IntPtr px_geterrstr(int pxerrno);

        /// <summary>
        /// 设置socket联接的超时时间,单位秒
        /// </summary>
        /// <param name="sec_time"></param>
        /// <returns>0成功,-1 失败</returns>
        [DllImport("atmi.dll", SetLastError = true)]
        public static extern int px_setconntime(int sec_time);
    }

    //动态库调用类
    class EIImtopManager
    {
        /// <summary>
        /// The native calls return negative codes on failure, so the absolute value is passed to
        /// px_geterrstr: a return of -3 looks up code 3. The returned pointer is read as an ANSI
        /// string and is not freed here.
        /// </summary>
        private static string GetErrorMsg(int return_code)
        {
            return Marshal.PtrToStringAnsi(ImtopInterop.px_geterrstr(System.Math.Abs (return_code)));
        }

        /// <summary>
        /// 随机获取一个活动的WSNADDR
        /// </summary>
        /// <param name="serverAddrs"></param>
        /// <returns>可用的WSNADDR</returns>
        public static string GetPartServer(List<string> serverAddrs)
        {
            string wsnaddr = "" ;
            // Works on a copy so failed addresses can be removed without changing the caller's
            // list.
            List<string> serverAddrsTemp = new List<string>(serverAddrs.Count);

            for (int i = 0; i < serverAddrs.Count; i++)
            {
                serverAddrsTemp.Add(serverAddrs[i]);
            }

            Random random = new Random();
            bool isActive = false;

            // With an empty list, the indexing inside the try fails and RemoveAt in the catch then
            // throws ArgumentOutOfRangeException out of the method. The message below is therefore
            // reached only after a non-empty list has been exhausted.
            do
            {
                // Picks evenly among the addresses that have not failed yet. With [A, B, C] and A
                // failing, the next try chooses only between B and C.
                int index = random.Next(serverAddrsTemp.Count);
                try
                {
                    wsnaddr = serverAddrsTemp[index];
                    // The return value is not checked; a bad address shows up as a px_init
                    // failure.
                    ImtopInterop.px_setsrvaddr(wsnaddr);
                    EIManager.Instance.WriteLog(string.Format("{0}@{1}:Try connecting {2}", Thread.CurrentThread.ManagedThreadId, Process.GetCurrentProcess().Id, wsnaddr));
                    DateTime doWorkTime = DateTime.Now;
                    // A successful init is the test that the server can be reached. The session is
                    // closed straight away by px_term, and CallService opens its own session
                    // later.
                    int ret = ImtopInterop.px_init(0);
                    if (ret < 0)
                    {
                        throw new ApplicationException("iMTop PX_INIT FAIL!" + GetErrorMsg(ret));
                    }

                    TimeSpan ts = DateTime.Now - doWorkTime;
                    EIManager.Instance.WriteLog(string.Format("{0}@{1}:px_init finished. {2} ms elapsed.", Thread.CurrentThread.ManagedThreadId, Process.GetCurrentProcess().Id, ts.TotalMilliseconds));

                    isActive = true;
                    ImtopInterop.px_term();
                    ts = DateTime.Now - doWorkTime;
                    EIManager.Instance.WriteLog(string.Format("{0}@{1}:px_term finished. {2} ms elapsed.", Thread.CurrentThread.ManagedThreadId, Process.GetCurrentProcess().Id, ts.TotalMilliseconds));
                    return wsnaddr;
                }
                catch (Exception e)
                {
                    EIManager.Instance.WriteLog(string.Format("{0}@{1}:tpterm finished. {2}:{3}", Thread.CurrentThread.ManagedThreadId, Process.GetCurrentProcess().Id, e.Source, e.Message));
                    // Each failed address is dropped, so each one is tried at most once per call.
                    // continue jumps to the loop condition, which ends the loop once the list is
                    // empty.
                    serverAddrsTemp.RemoveAt(index);
                    continue;
                }
            } while (!isActive && serverAddrsTemp.Count > 0);

            // Reached only when every address in a non-empty list has failed.
            string msg = "Can't connect to any application server.";
            Logger.Error(msg);
            throw new Exception(msg);
        }
        /// <summary>
        /// 服务调用
        /// </summary>
        /// <param name="wsnaddr"></param>
        /// <param name="svc_name"></param>
        /// <param name="buff"></param>
        /// <returns></returns>
        public static byte[] CallService(string wsnaddr, string svc_name, byte[] buff)
        {
            DateTime doWorkTime = DateTime.Now;
            // Set only after px_init succeeds, so the finally block calls px_term only for a
            // session that was opened.
            bool isConnectionSucced = false;
            try
            {
                ImtopInterop.px_setsrvaddr(wsnaddr);
                EIManager.Instance.WriteLog(string.Format("{0}@{1}:Initializing service call for {2}. WSNADDR is {3}", Thread.CurrentThread.ManagedThreadId, Process.GetCurrentProcess().Id, svc_name, wsnaddr));
                int ret = ImtopInterop.px_init(0);
                if (ret < 0)
                {
                    throw new ApplicationException(string.Format("iMTop PX_INIT FAIL[{0}]!{1}", ret, GetErrorMsg(ret)));
                }


                isConnectionSucced = true;
                TimeSpan ts = DateTime.Now - doWorkTime;
                EIManager.Instance.WriteLog(string.Format("{0}@{1}:px_ini tfinished. {2} ms elapsed.", Thread.CurrentThread.ManagedThreadId, Process.GetCurrentProcess().Id, ts.TotalMilliseconds));

                // Pins the input array so the garbage collector cannot move it while the native
                // call reads from its address.
                GCHandle handle = GCHandle.Alloc(buff, GCHandleType.Pinned);
                IntPtr data = handle.AddrOfPinnedObject();
                EIManager.Instance.WriteLog(string.Format("{0}@{1}:Begin to call service {2}.. Input data length is {3}.", Thread.CurrentThread.ManagedThreadId, Process.GetCurrentProcess().Id, svc_name, buff.Length));
                IntPtr pctrlData = IntPtr.Zero;
                int pctrlLen = 0;
                int appcode = 0;
                // On success the library fills pctrlData with reply memory it owns and pctrlLen
                // with that memory's length.
                ret = ImtopInterop.px_call(svc_name, data, buff.Length, out pctrlData, out pctrlLen, out appcode, 0);
                // Unpinned as soon as the call returns, because the library is done with the
                // input.
                if (handle.IsAllocated) handle.Free();
                if (ret < 0)
                {
                    throw new ApplicationException(string.Format("iMTop PX_CALL failed[{0}]!{1}", ret, GetErrorMsg(ret)));
                }
                ts = DateTime.Now - doWorkTime;
                EIManager.Instance.WriteLog(string.Format("{0}@{1}:px_call finished. {2} ms elapsed. Output data length is {3}.", Thread.CurrentThread.ManagedThreadId, Process.GetCurrentProcess().Id, ts.TotalMilliseconds, pctrlLen));

                // The reply is copied into managed memory before px_free releases it; a length of
                // 0 gives an empty array.
                byte[] output = new byte[pctrlLen];
                Marshal.Copy(pctrlData, output, 0, pctrlLen);

                ImtopInterop.px_free(pctrlData);
                return output;
            }
            catch (Exception e)
            {
                // Every failure inside the try, including the init and call errors above, is
                // logged and rethrown as a single ApplicationException that names the service and
                // address and keeps the original as InnerException.
                Logger.Error(string.Format("Call serivce [{0}] failed. WSNADDR is [{1}]. {2}", svc_name, wsnaddr, e.Message));
                throw new ApplicationException(string.Format("Call serivce [{0}] failed. WSNADDR is [{1}]. {2}", svc_name, wsnaddr, e.Message), e);
            }
            finally
            {
                //解决死机问题
                if (isConnectionSucced)
                {
                    // Runs on success and also on failures after a successful init, so each opened
                    // session is closed.
                    ImtopInterop.px_term();
                    TimeSpan ts = DateTime.Now - doWorkTime;
                    EIManager.Instance.WriteLog(string.Format("{0}@{1}:tpterm finished. {2} ms elapsed.", Thread.CurrentThread.ManagedThreadId, Process.GetCurrentProcess().Id, ts.TotalMilliseconds));
                }
            }
            
        }

        /// <summary>
        /// 异步调用服务
        /// </summary>
        /// <param name="wsnaddr"></param>
        /// <param name="svc_name"></param>
        /// <param name="buff"></param>
        /// <returns></returns>
        public static int CallServiceAsync(string wsnaddr, string svc_name, byte[] buff)
        {
            return 0;
        }

    }
}
