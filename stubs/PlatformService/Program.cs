// Stand-in for the platform's web service that the IDK signs in with: serves sign-in, catalog
// info and configuration info as DataSet XML over HTTP on loopback, from its own data file, at the
// address of partition BGES in the iPlat4C.xml it is given.
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace PlatformService
{
    public class Program
    {
        private readonly DataSet data = new DataSet();
        private readonly HttpListener listener = new HttpListener();

        /// <summary>PlatformService.exe iPlat4C.xml [data.xml]</summary>
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("PlatformService.exe iPlat4C.xml [data.xml]");
                return;
            }
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlatformService.xml");
            Program service = Start(args[0], dataFile);
            Console.WriteLine("listening on {0}", string.Join(" ", service.listener.Prefixes));
            Thread.Sleep(Timeout.Infinite);
        }

        public static Program Start(string iplat4cXml, string dataFile)
        {
            var config = new DataSet();
            config.ReadXml(iplat4cXml);
            DataRow[] bges = config.Tables["Partition"].Select("PartName='BGES'");
            string url = bges[0]["WebProxy"].ToString();
            return new Program(url.EndsWith("/") ? url : url + "/", dataFile);
        }

        private Program(string prefix, string dataFile)
        {
            data.ReadXml(dataFile);
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                try
                {
                    DataTable answer = Answer(context.Request);
                    var set = new DataSet("Answer");
                    set.Tables.Add(answer);
                    var text = new StringWriter();
                    set.WriteXml(text, XmlWriteMode.WriteSchema);
                    byte[] body = Encoding.UTF8.GetBytes(text.ToString());
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 404;
                    Console.WriteLine(e.Message);
                }
                context.Response.Close();
            }
        }

        private DataTable Answer(HttpListenerRequest request)
        {
            string service = request.Url.Segments[request.Url.Segments.Length - 1];
            var query = request.QueryString;
            switch (service)
            {
                case "Login":
                    {
                        var result = new DataTable("LOGIN");
                        result.Columns.Add("RESULT");
                        bool known = false;
                        foreach (DataRow user in data.Tables["USER"].Rows)
                            known |= user["NAME"].ToString() == query["user"] && user["PASSWORD"].ToString() == query["password"];
                        result.Rows.Add(known ? "1" : "0");
                        return result;
                    }
                case "CatalogInfo":
                    return Rows("CATALOG", "PARTITION", query["partition"]);
                case "ConfigInfo":
                    return Rows("CONFIG", "CONFIG", query["partition"]);
                default:
                    throw new ArgumentException("unknown service " + service);
            }
        }

        private DataTable Rows(string table, string column, string value)
        {
            DataTable rows = data.Tables[table].Clone();
            foreach (DataRow row in data.Tables[table].Rows)
                if (row[column].ToString() == value)
                    rows.ImportRow(row);
            return rows;
        }
    }
}
