/*
 * Runs a small HTTP server on a free loopback port that records each request path under /api/ and
 * replies with the status and body the test's function returns for that path. A background loop
 * serves one request at a time until the listener is closed by Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Mint.Tests
{
    /// <summary>
    /// A server on 127.0.0.1 that records the paths posted to it and answers each with the status
    /// and body the test gives.
    /// </summary>
    public sealed class FakeApi : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public FakeApi(Func<string, (int Status, string Body)> answer)
        {
            // Binding port 0 lets the OS pick a free port; the probe is stopped straight away so
            // the HttpListener can take that port for its prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/api/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    // Strips the prefix, so "/api/AppUser/authenticate" is recorded and answered
                    // as "AppUser/authenticate".
                    var path = context.Request.Url.AbsolutePath.Substring("/api/".Length);
                    // Recording before answering means Requests lists every path that reached the
                    // server, whatever the answer function returns.
                    Requests.Enqueue(path);
                    var (status, body) = answer(path);
                    context.Response.StatusCode = status;
                    // A null body from the answer function is sent as an empty response.
                    var bytes = Encoding.UTF8.GetBytes(body ?? "");
                    await context.Response.OutputStream.WriteAsync(bytes);
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }

        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public void Dispose() => listener.Close();
    }
}
