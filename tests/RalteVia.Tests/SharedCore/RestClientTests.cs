/*
 * Exercises the REST client against a real HTTP listener on the loopback interface, and tests the
 * status-code check of a server connection. TinyServer picks a free port, starts listening and
 * serves on a background task until it is disposed. The last URL segment of each request becomes
 * the reply status and the request body is echoed back, so a test can choose any status and see
 * its body return unchanged. A port found free but left without a listener gives the unreachable
 * case.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Server;
using SharedCore.Server.Interfaces;
using Xunit;

namespace RalteVia.Tests.SharedCore
{
    public class RestClientTests
    {
        /// <summary>
        /// A server on 127.0.0.1 that answers /status/{code} with that status code and echoes the
        /// request body.
        /// </summary>
        private sealed class TinyServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly CancellationTokenSource stop = new CancellationTokenSource();

            public TinyServer()
            {
                Port = FreePort();
                listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
                listener.Start();
                // Serving runs on the thread pool so the constructor returns at once; the loop
                // ends when GetContextAsync throws, which closing the listener in Dispose brings
                // about.
                Task.Run(Serve);
            }

            public int Port { get; }

            private async Task Serve()
            {
                while (!stop.IsCancellationRequested)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }

                    string body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                    // Segments[^1] is the last path segment, so a request to .../status/409 gives
                    // "409"; the status comes only from this, and the URL must end in a number.
                    int code = int.Parse(context.Request.Url.Segments[^1]);
                    context.Response.StatusCode = code;
                    byte[] reply = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                // The token is not passed to GetContextAsync, so Cancel alone does not wake a
                // pending wait; closing the listener does, and the loop then returns from its
                // catch.
                stop.Cancel();
                listener.Close();
            }
        }

        private sealed class TestServerConnection : AbstractServerConnection<IServerApi>
        {
            public TestServerConnection() : base(null)
            {
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick an unused port; the listener is stopped right away so the
            // caller can take the port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        [Fact]
        public async Task TheServersStatusCodeComesBackAsItIs()
        {
            const int code = 409;
            using var server = new TinyServer();
            var client = new RestClient(false);

            // For the server to answer 409, the client must join the base URL with the fourth
            // argument, /status plus /409; TinyServer then replies with the posted JSON as the
            // body.
            HttpResponseMessage response = await client.DoRequest($"http://127.0.0.1:{server.Port}/status", HttpMethod.Post, "{\"a\":1}", $"/{code}", new List<KeyValuePair<string, string>>(), true, 10);

            Assert.Equal((HttpStatusCode)code, response.StatusCode);
            Assert.Equal("{\"a\":1}", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AServerThatCannotBeReachedIsAConnectionError()
        {
            var client = new RestClient(false);
            // FreePort returns a port with nothing listening on it, so the connection is refused,
            // and the test expects a SharedCoreException carrying CONNECTION_ERROR.
            var error = await Assert.ThrowsAsync<SharedCoreException>(() =>
                client.DoRequest($"http://127.0.0.1:{FreePort()}/status", HttpMethod.Get, string.Empty, "/200", new List<KeyValuePair<string, string>>(), true, 5));
            Assert.Equal(SharedCoreErrorCode.CONNECTION_ERROR, error.GetEnumErrorCode());
        }

        [Fact]
        public void SuccessPassesOtherStatusesFailAndA401EndsTheSession()
        {
            var connection = new TestServerConnection();
            string invalidSession = null;
            connection.OnSessionInvalid += (sender, reason) => invalidSession = reason;

            // 2xx codes pass and the 4xx codes other than 401 just return false without raising
            // OnSessionInvalid, which the Assert.Null below confirms.
            Assert.True(connection.VerifyHTTPStatusCode(HttpStatusCode.OK));
            Assert.True(connection.VerifyHTTPStatusCode(HttpStatusCode.NoContent));
            Assert.False(connection.VerifyHTTPStatusCode(HttpStatusCode.BadRequest));
            Assert.False(connection.VerifyHTTPStatusCode(HttpStatusCode.Conflict));
            Assert.Null(invalidSession);

            // Of the codes tried, 401 alone both throws with Unauthorized and raises
            // OnSessionInvalid with a reason.
            var error = Assert.Throws<SharedCoreException>(() => connection.VerifyHTTPStatusCode(HttpStatusCode.Unauthorized));
            Assert.Equal(SharedCoreErrorCode.Unauthorized, error.GetEnumErrorCode());
            Assert.NotNull(invalidSession);
        }
    }
}
