// Stand-in for the licence server LicenseService talks to (POST <base>/activate, /validate and
// /release with JSON {key, machine, email}). It knows no key: every request gets the refusal
// for an unknown key, HTTP 404 with {"ok":false,"reason":"not_found"}. It never answers success.
// Listens on 127.0.0.1 at a free port; tests start it and dispose it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public sealed class LicenseServerStub : IDisposable
    {
        private static readonly byte[] Refusal = Encoding.UTF8.GetBytes("{\"ok\":false,\"reason\":\"not_found\"}");

        private readonly HttpListener m_listener = new HttpListener();
        private int m_requestCount;

        public LicenseServerStub()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Url = "http://127.0.0.1:" + port + "/";
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Base address to put in AppConfig.LicenseServerUrl.
        /// </summary>
        public string Url { get; }

        public int RequestCount
        {
            get { return Volatile.Read(ref m_requestCount); }
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    using (StreamReader reader = new StreamReader(context.Request.InputStream)) reader.ReadToEnd();
                    Interlocked.Increment(ref m_requestCount);
                    context.Response.StatusCode = 404;
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.ContentLength64 = Refusal.Length;
                    context.Response.OutputStream.Write(Refusal, 0, Refusal.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
