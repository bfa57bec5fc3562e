/*
 * Serves the files under root over HTTP on a loopback port for the update tests; a background
 * thread answers one request at a time until Dispose closes the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Shared
{
    /// <summary>
    /// Serves a folder over HTTP on a free loopback port, as the update server does.
    /// </summary>
    public sealed class StaticServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string root;
        public readonly string Url;

        public StaticServer(string root)
        {
            this.root = root;
            // Binding port 0 lets the OS choose a free port, which is then released so that
            // HttpListener can claim it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws after Close, which ends the loop.
                try { context = listener.GetContext(); } catch { return; }
                // The URL path is unescaped and joined to root, so %20 in a request maps to a
                // space in the file name.
                string path = Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
                if (File.Exists(path))
                {
                    byte[] body = File.ReadAllBytes(path);
                    context.Response.ContentLength64 = body.Length;
                    // A HEAD request gets the length but no body.
                    if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else if (!Directory.Exists(path)) context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
