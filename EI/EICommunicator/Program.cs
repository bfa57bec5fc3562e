using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace EI
{
    /// <summary>
    /// EICommunicator.exe address middlewareType charSet parentProcessId
    /// Serves CProcessHost's pipe (the address with ':' made '_', then the parent's id) in message
    /// mode: each connection brings a 40-byte header (10-digit length, service name padded to 30)
    /// and the payload; the service is called at the address through the named middleware, the
    /// reply written and the connection closed. Ends with its parent.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("EICommunicator.exe address middlewareType charSet parentProcessId");
                return 1;
            }
            string address = args[0];
            MiddleWareType middleware = ParseMiddleware(args[1]);
            string pipeName = address.Replace(':', '_') + args[3];
            int parent = int.Parse(args[3]);
            new Thread(() => { while (IsRunning(parent)) Thread.Sleep(1000); Environment.Exit(0); }) { IsBackground = true }.Start();

            while (true)
            {
                NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Message);
                pipe.WaitForConnection();
                new Thread(() => Serve(pipe, middleware, address)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Polled, since a process that is not our child can't be waited for everywhere.
        /// </summary>
        internal static bool IsRunning(int processId)
        {
            try
            {
                return !Process.GetProcessById(processId).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// TUXEDO and IXTOP as in IPLAT4C.xml, or a MiddleWareType name or number.
        /// </summary>
        internal static MiddleWareType ParseMiddleware(string type)
        {
            if (type.Equals("TUXEDO", StringComparison.OrdinalIgnoreCase)) return MiddleWareType.Tuxedo;
            if (type.Equals("IXTOP", StringComparison.OrdinalIgnoreCase)) return MiddleWareType.IMTOP;
            return (MiddleWareType)Enum.Parse(typeof(MiddleWareType), type, true);
        }

        private static void Serve(NamedPipeServerStream pipe, MiddleWareType middleware, string address)
        {
            using (pipe)
            {
                try
                {
                    string header = Encoding.UTF8.GetString(ReadExactly(pipe, 40));
                    int length = int.Parse(header.Substring(0, 10));
                    string service = header.Substring(10).Trim();
                    byte[] request = ReadExactly(pipe, length);
                    string wsnAddr = middleware == MiddleWareType.Tuxedo ? "//" + address : address;
                    byte[] reply = EIManager.Instance.CallServiceDirectly(middleware, wsnAddr, service, request);
                    if (reply != null)
                        pipe.Write(reply, 0, reply.Length);
                    pipe.Flush();
                }
                catch (Exception e)
                {
                    Logger.Error(string.Format("EICommunicator call failed. {0}", e.Message));
                }
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }
    }
}
