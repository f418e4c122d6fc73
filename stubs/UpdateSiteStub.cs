// Stand-in for the update site: serves the files of one folder over HTTP on 127.0.0.1, so that
// the update check can be pointed at this machine through KEYGUARD_UPDATE_URL. The query string
// (the ticks the check appends) is ignored; a missing file answers 404.
using System.IO;
using System.Net;

namespace Stubs
{
    public sealed class UpdateSiteStub : LoopbackServer
    {
        private readonly string m_folder;

        public UpdateSiteStub(string folder)
        {
            m_folder = folder;
        }

        protected override void Answer(HttpListenerContext context)
        {
            string path = Path.Combine(m_folder, context.Request.Url.AbsolutePath.TrimStart('/'));
            if (!File.Exists(path))
            {
                context.Response.StatusCode = 404;
                return;
            }
            byte[] body = File.ReadAllBytes(path);
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
