// Stand-in for the platform's application server (Tuxedo and iMTOP back-ends): listens on loopback
// ports and speaks the protocol of stubs/native/wire.h. It answers epespartinfo, epesfunctionget
// and epedlog_write from its own data file, and returns any other request as it came.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EI;

namespace AppServer
{
    public class Program
    {
        private const int TPESVCFAIL = 11;
        private readonly DataSet data = new DataSet();
        private readonly string dbLogFile;
        private readonly List<TcpListener> listeners = new List<TcpListener>();

        /// <summary>AppServer.exe data.xml port [port ...]</summary>
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("AppServer.exe data.xml port [port ...]");
                return;
            }
            var ports = new List<int>();
            for (int i = 1; i < args.Length; i++) ports.Add(int.Parse(args[i]));
            Start(args[0], ports.ToArray());
            Console.WriteLine("listening on 127.0.0.1 ports {0}", string.Join(", ", args, 1, args.Length - 1));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening; epedlog_write rows go to DbLog.txt beside the data file.
        /// </summary>
        public static Program Start(string dataFile, params int[] ports)
        {
            return new Program(dataFile, ports);
        }

        private Program(string dataFile, int[] ports)
        {
            data.ReadXml(dataFile);
            dbLogFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "DbLog.txt");
            foreach (int port in ports)
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listeners.Add(listener);
                new Thread(() => Accept(listener)) { IsBackground = true }.Start();
            }
        }

        public void Stop()
        {
            listeners.ForEach(listener => listener.Stop());
        }

        private void Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); } catch (SocketException) { return; } catch (ObjectDisposedException) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (Stream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        uint flags = ReadU32(stream);
                        string service = Encoding.ASCII.GetString(ReadPart(stream));
                        string type = Encoding.ASCII.GetString(ReadPart(stream));
                        string subtype = Encoding.ASCII.GetString(ReadPart(stream));
                        byte[] request = ReadPart(stream);
                        uint status = 0;
                        byte[] reply;
                        try
                        {
                            reply = Handle(service, request);
                        }
                        catch (Exception e)
                        {
                            status = TPESVCFAIL;
                            reply = Encoding.Default.GetBytes(e.Message + "\0");
                            type = "STRING";
                            subtype = "";
                        }
                        if ((flags & 1) != 0) continue;
                        WriteU32(stream, status);
                        WritePart(stream, Encoding.ASCII.GetBytes(type));
                        WritePart(stream, Encoding.ASCII.GetBytes(subtype));
                        WritePart(stream, reply);
                    }
                }
                catch (EndOfStreamException)
                {
                }
                catch (IOException)
                {
                }
            }
        }

        private byte[] Handle(string service, byte[] request)
        {
            switch (service)
            {
                case "epespartinfo":
                    {
                        var reply = new EIInfo();
                        reply.Tables.Clear();
                        reply.Tables.Add(data.Tables["TEPPARTITION"].Copy());
                        reply.Tables.Add(data.Tables["TEPSERVER"].Copy());
                        return reply.Serialize();
                    }
                case "epesfunctionget":
                    {
                        string eventId = EIInfo.Deserialize(request).Tables[0].Rows[0]["EVENTID"].ToString();
                        string mapped = "NULL";
                        DataTable functions = data.Tables["FUNCTION"];
                        if (functions != null)
                            foreach (DataRow row in functions.Select())
                                if (row["EVENTID"].ToString() == eventId) mapped = row["SERVICE"].ToString();
                        var reply = new EIInfo();
                        reply.AddColName("SVC_NAME");
                        reply.SetColVal(1, "SVC_NAME", mapped);
                        return reply.Serialize();
                    }
                case "epedlog_write":
                    {
                        DataTable row = EIInfo.Deserialize(request).Tables[0];
                        var line = new List<string>();
                        foreach (DataColumn column in row.Columns)
                            line.Add(column.ColumnName + "=" + row.Rows[0][column]);
                        lock (this) File.AppendAllText(dbLogFile, string.Join("\t", line) + Environment.NewLine);
                        return new EIInfo().Serialize();
                    }
                default:
                    return request;
            }
        }

        private static uint ReadU32(Stream stream)
        {
            byte[] b = ReadExactly(stream, 4);
            return (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(b, 0));
        }

        private static byte[] ReadPart(Stream stream)
        {
            return ReadExactly(stream, (int)ReadU32(stream));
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

        private static void WriteU32(Stream stream, uint value)
        {
            stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)value)), 0, 4);
        }

        private static void WritePart(Stream stream, byte[] part)
        {
            WriteU32(stream, (uint)part.Length);
            stream.Write(part, 0, part.Length);
        }
    }
}
