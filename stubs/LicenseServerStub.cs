// Stand-in for the licence server LicenseService talks to (POST <base>/activate, /validate and
// /release with JSON {key, machine, email}). It knows no key: every request gets the refusal
// for an unknown key, HTTP 404 with {"ok":false,"reason":"not_found"}. It never answers success.
// Listens on 127.0.0.1 at a free port; tests start it and dispose it.
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
    public sealed class LicenseServerStub : LoopbackServer
    {
        private static readonly byte[] Refusal = Encoding.UTF8.GetBytes("{\"ok\":false,\"reason\":\"not_found\"}");

        private int m_requestCount;

        public int RequestCount
        {
            get { return Volatile.Read(ref m_requestCount); }
        }

        protected override void Answer(HttpListenerContext context)
        {
            using (StreamReader reader = new StreamReader(context.Request.InputStream)) reader.ReadToEnd();
            Interlocked.Increment(ref m_requestCount);
            context.Response.StatusCode = 404;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = Refusal.Length;
            context.Response.OutputStream.Write(Refusal, 0, Refusal.Length);
        }
    }
}
