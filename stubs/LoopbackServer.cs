// The part the server stand-ins share (licence server, update site): an HTTP listener on
// 127.0.0.1 at a free port that answers each request on a background thread until disposed.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    public abstract class LoopbackServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();

        protected LoopbackServer()
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Base address, ending in '/'.
        /// </summary>
        public string Url { get; private set; }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        protected abstract void Answer(HttpListenerContext context);

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = m_listener.GetContext(); }
                catch { return; }
                try
                {
                    using (HttpListenerResponse response = context.Response) Answer(context);
                }
                catch { }
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
