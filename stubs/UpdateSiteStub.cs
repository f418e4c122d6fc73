// Stand-in for the update site: serves the files of one folder over HTTP on 127.0.0.1, so that
// the update check can be pointed at this machine through KEYGUARD_UPDATE_URL. The query string
// (the ticks the check appends) is ignored; a missing file answers 404.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    public sealed class UpdateSiteStub : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_folder;

        public UpdateSiteStub(string folder)
        {
            m_folder = folder;
            BaseUrl = "http://127.0.0.1:" + FreePort() + "/";
            m_listener.Prefixes.Add(BaseUrl);
            m_listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; private set; }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_listener.GetContext(); }
                catch { return; }
                string path = Path.Combine(m_folder, context.Request.Url.AbsolutePath.TrimStart('/'));
                using (HttpListenerResponse response = context.Response)
                {
                    if (!File.Exists(path))
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    byte[] body = File.ReadAllBytes(path);
                    response.ContentType = "application/json";
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
