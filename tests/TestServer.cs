/*
 * Runs a loopback HTTP server for tests. It listens on a free port, keeps a record of every
 * request it receives, and hands each one to a caller-supplied handler that writes the response.
 * One background thread accepts requests one at a time and appends each record to Requests before
 * the handler runs, so a request is recorded even when the handler stalls or throws. Reply builds
 * common handlers. Single fetches the lone recorded request. Dispose closes the listener, which
 * also ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IS.Platform.Smev.Common.Tests
{
    /// <summary>
    /// HTTP listener on 127.0.0.1 that records each request and answers it with the handler.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        internal class Received
        {
            public string Method;
            public string Path;
            public string ContentType;
            public NameValueCollection Headers;
            public byte[] Body;
            /// <summary>
            /// Decodes the whole body as UTF-8 on each access.
            /// </summary>
            public string Text { get { return Encoding.UTF8.GetString(Body); } }
        }

        private readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public readonly List<Received> Requests = new List<Received>();

        /// <summary>
        /// Convenience overload for handlers that ignore the request.
        /// </summary>
        public TestServer(Action<HttpListenerResponse> respond) : this((request, response) => respond(response)) { }

        public TestServer(Action<Received, HttpListenerResponse> respond)
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // Background thread so a listener blocked in GetContext does not keep the test process
            // alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        var body = new MemoryStream();
                        // The body is read in full before the handler runs, so Body is complete
                        // even if the handler never touches the request.
                        context.Request.InputStream.CopyTo(body);
                        var received = new Received
                        {
                            Method = context.Request.HttpMethod,
                            Path = context.Request.Url.AbsolutePath,
                            ContentType = context.Request.ContentType,
                            Headers = context.Request.Headers,
                            Body = body.ToArray()
                        };
                        lock (Requests)
                            Requests.Add(received);
                        // Handler failures are swallowed per request so one bad response does not
                        // stop the loop from serving later requests.
                        try
                        {
                            respond(received, context.Response);
                            // Closing the response is what sends it and frees the connection.
                            context.Response.Close();
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Binds port 0 on loopback so the OS assigns an unused port, then releases it for the
        /// caller; the refused-connection tests use such a port with nothing listening.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static Action<HttpListenerResponse> Reply(string text, string contentType = "text/xml; charset=utf-8", int status = 200)
        {
            return response =>
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                response.StatusCode = status;
                response.ContentType = contentType;
                // Content length is set before writing, since HttpListener fixes the headers when
                // the output stream is first written.
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            };
        }

        /// <summary>
        /// Returns the only recorded request; any other count throws, e.g. two requests give the
        /// message "2 requests".
        /// </summary>
        public Received Single()
        {
            lock (Requests)
                return Requests.Count == 1 ? Requests[0] : throw new InvalidOperationException(Requests.Count + " requests");
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
