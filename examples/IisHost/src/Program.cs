// Stands in for IIS, which is not on this machine (and Debian's xsp4 does not start): it hosts an
// ASP.NET site folder with System.Web.Hosting.ApplicationHost and hands it the requests of an
// HttpListener on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace IisHost
{
    public static class Program
    {
        /// <summary>IisHost.exe [site folder] [prefix]; the site's bin holds this exe.</summary>
        public static void Main(string[] args)
        {
            // A relative folder resolves against the current directory; ApplicationHost needs a
            // full physical path.
            string site = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
            string prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:8088/";
            // Makes a new application domain for the site and returns a proxy to a Host created
            // there; Host is loaded from the site's bin.
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
            // Listen never returns, so Main blocks here for the life of the process.
            host.Listen(prefix);
        }
    }

    /// <summary>Runs inside the site's application domain.</summary>
    public class Host : MarshalByRefObject
    {
        public void Listen(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix);
            while (true)
            {
                // Blocks until a request arrives; each request runs on the thread pool so a slow
                // page does not stop new requests being accepted.
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(delegate { HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context)); });
            }
        }

        /// <summary>
        /// A null lease means the remoting proxy held in the default domain never expires.
        /// </summary>
        public override object InitializeLifetimeService() => null;
    }

    /// <summary>One HttpListener request as ASP.NET sees it (GET only: no request body).</summary>
    internal class ListenerWorkerRequest : SimpleWorkerRequest
    {
        private readonly HttpListenerContext context;

        public ListenerWorkerRequest(HttpListenerContext context)
            : base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            this.context = context;
        }

        public override string GetHttpVerbName() => context.Request.HttpMethod;
        public override string GetRawUrl() => context.Request.RawUrl;
        public override string GetRemoteAddress() => context.Request.RemoteEndPoint.Address.ToString();
        public override int GetRemotePort() => context.Request.RemoteEndPoint.Port;
        public override string GetLocalAddress() => context.Request.LocalEndPoint.Address.ToString();
        public override int GetLocalPort() => context.Request.LocalEndPoint.Port;
        /// <summary>
        /// A header the request lacks gives null.
        /// </summary>
        public override string GetKnownRequestHeader(int index) => context.Request.Headers[GetKnownRequestHeaderName(index)];
        public override string GetUnknownRequestHeader(string name) => context.Request.Headers[name];

        public override string[][] GetUnknownRequestHeaders()
        {
            var headers = new System.Collections.Generic.List<string[]>();
            foreach (string name in context.Request.Headers.AllKeys)
                if (GetKnownRequestHeaderIndex(name) < 0) headers.Add(new[] { name, context.Request.Headers[name] });
            return headers.ToArray();
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            context.Response.StatusCode = statusCode;
            context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value) => SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);

        public override void SendUnknownResponseHeader(string name, string value)
        {
            // HttpListener sets the framing headers itself.
            if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) context.Response.ContentLength64 = long.Parse(value);
            else if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) context.Response.ContentType = value;
            else if (!name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase) && !name.Equals("Connection", StringComparison.OrdinalIgnoreCase) && !name.Equals("Keep-Alive", StringComparison.OrdinalIgnoreCase))
                context.Response.AddHeader(name, value);
        }

        public override void SendResponseFromMemory(byte[] data, int length) => context.Response.OutputStream.Write(data, 0, length);
        public override void FlushResponse(bool finalFlush) => context.Response.OutputStream.Flush();
        /// <summary>
        /// Close sends the response to the client; without it the client would keep waiting.
        /// </summary>
        public override void EndOfRequest() => context.Response.Close();
    }
}
