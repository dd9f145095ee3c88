/*
 * Runs an HttpListener on a free loopback port and serves it from a background thread. The
 * constructor points the static NetBase and LogServer addresses at this listener and clears the
 * cached token, so every service call in a test reaches it. Each request is recorded in Requests
 * before the handler builds the answer, and tests read the records through Seen. Dispose stops the
 * listener, which ends the serve loop. The assembly attribute turns off parallel tests because
 * those addresses and the token are static, and each new server overwrites them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using briredor.BLL.NetService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// One request the test server took.
    /// </summary>
    public class SeenRequest
    {
        public string Method;
        public string Path;
        /// <summary>
        /// Uri.Query keeps the leading question mark, for example "?sn=A1".
        /// </summary>
        public string Query;
        /// <summary>
        /// The raw request body, which is left URL-encoded when the service sends a form.
        /// </summary>
        public string Body;
        public WebHeaderCollection Headers = new WebHeaderCollection();
    }

    /// <summary>
    /// An HTTP listener on 127.0.0.1 standing for the account and log servers: it answers each
    /// path from the handler the test gives and keeps every request. The services are pointed at it.
    /// </summary>
    public class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;
        /// <summary>
        /// The serve thread adds to this queue while the test thread reads it, hence a concurrent
        /// queue.
        /// </summary>
        public readonly ConcurrentQueue<SeenRequest> Requests = new ConcurrentQueue<SeenRequest>();
        /// <summary>
        /// The handler is read again for each request, so replacing it changes the answers from the
        /// next request on.
        /// </summary>
        public Func<SeenRequest, string> Handler { get; set; }
        /// <summary>
        /// One HTTP status is used for every response; the account code travels separately inside
        /// the JSON body.
        /// </summary>
        public int StatusCode { get; set; } = 200;
        public string Url { get; }

        public TestServer(Func<SeenRequest, string> handler)
        {
            Handler = handler;
            Url = "http://127.0.0.1:" + FreePort();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
            // A null token makes each test's first signed call fetch a token from /site/token
            // again.
            NetBase.ServerAddress = Url;
            briredor.NetLog.LogServer.ServerAddress = Url;
            NetAccessToken.NetToken = null;
        }

        /// <summary>
        /// The answer of an account-server call: code, msg and data as the services read them.
        /// </summary>
        public static string Answer(int code, string msg, string data)
        {
            // Data is inserted as raw JSON, and null becomes a JSON null. For example, Answer(200,
            // "ok", null) gives {"code":200,"msg":"ok","data":null}.
            return "{\"code\":" + code + ",\"msg\":\"" + msg + "\",\"data\":" + (data ?? "null") + "}";
        }

        /// <summary>
        /// Answers the token and time calls every signed request makes first; other paths go to
        /// the test's handler.
        /// </summary>
        public static Func<SeenRequest, string> WithToken(Func<SeenRequest, string> handler)
        {
            return r =>
            {
                // The access token "acc" answered here is the one tests later look for in the
                // authorization header.
                if (r.Path == "/site/token")
                    return Answer(200, "ok", "{\"access_token\":\"acc\",\"secret\":\"sec\",\"expires_at\":\"0\"}");
                if (r.Path == "/site/time")
                    return Answer(200, "ok", "{\"timestamp\":\"1700000000\"}");
                return handler(r);
            };
        }

        /// <summary>
        /// Returns a new list of the requests for one path, in the order they arrived.
        /// </summary>
        public List<SeenRequest> Seen(string path)
        {
            List<SeenRequest> found = new List<SeenRequest>();
            foreach (SeenRequest r in Requests)
                if (r.Path == path)
                    found.Add(r);
            return found;
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port, and stopping the probe frees it again for
            // the listener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext blocks until a request arrives, and it throws once Dispose stops the
                // listener, which ends the thread.
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                SeenRequest seen = new SeenRequest
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    Query = context.Request.Url.Query,
                };
                seen.Headers.Add(context.Request.Headers);
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                    seen.Body = reader.ReadToEnd();
                // The request is recorded before the handler runs, so it is kept even when the
                // answer is null.
                Requests.Enqueue(seen);
                // A null answer from the handler is sent as an empty body.
                byte[] answer = Encoding.UTF8.GetBytes(Handler(seen) ?? string.Empty);
                context.Response.StatusCode = StatusCode;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
