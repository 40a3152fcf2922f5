// Base of the stand-ins for the outside servers this program talks to (SMS gateways, car-park
// systems, payment gateways, the CRM platform, the WeChat API). Each stand-in is an HttpListener
// on a loopback prefix that answers from what it is sent and keeps it in memory.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace StandIns
{
    public abstract class StandInServer : IDisposable
    {
        private HttpListener _listener;

        /// <summary>Starts listening on the prefix (for example http://127.0.0.1:8201/).</summary>
        public StandInServer Start(string prefix)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Loop) { IsBackground = true, Name = GetType().Name }.Start();
            return this;
        }

        private void Loop()
        {
            while (_listener != null && _listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            string answer, contentType = "application/json; charset=utf-8";
            int status = 200;
            try
            {
                answer = Handle(ctx.Request, body, ref contentType, ref status);
            }
            catch (Exception ex)
            {
                status = 500;
                answer = ex.Message;
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(answer ?? "");
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = contentType;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        /// <summary>Answers one request; body is the request body read as UTF-8.</summary>
        protected abstract string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status);

        public void Dispose()
        {
            var l = _listener;
            _listener = null;
            if (l != null) l.Close();
        }
    }
}
