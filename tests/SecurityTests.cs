/*
 * Runs each public call of MockSso and ApiRequest against a StubServer and checks results, server
 * codes and network failures. xUnit builds a new instance for each test, so every test gets its
 * own StubServer on a fresh loopback port, which Dispose stops. AssertGatewayAccepts posts with a
 * token and checks which user StubServer maps it to.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using mock.api.gw;
using mock.model;
using mock.model.api.gw;
using mock.sso;
using mock.stubs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace mock.tests
{
    /// <summary>
    /// One test per public call of MockSso and ApiRequest, against the stand-in started on a free loopback port.
    /// </summary>
    public class SecurityTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the port is chosen before the
        /// server starts on it.
        /// </summary>
        private readonly string _url = "http://127.0.0.1:" + FreePort();
        private readonly StubServer _server;

        public SecurityTests()
        {
            _server = new StubServer(_url + "/");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void Login_GivesTokenAndTgt_WrongPasswordFailsWithServerCode()
        {
            var sso = NewSso();
            var login = sso.Login("alice", "alice-pass");
            Assert.Equal(ResultState.Ok, login.ResultState);
            AssertGatewayAccepts(login.Data, "alice");
            Assert.StartsWith("TGT-", sso.GetCurrLoginTgt().Data);

            // StubServer rejects this password with code 1001 and this message, and the result
            // must carry both over.
            var wrong = NewSso().Login("alice", "bob-pass");
            Assert.Equal(ResultState.Fail, wrong.ResultState);
            Assert.Equal("1001", wrong.StatusCode);
            Assert.Equal("invalid user name or password", wrong.Message);

            // ServeOnce replies with a code but no message; the code must still come through.
            var noMessage = NewSso(ServeOnce("{\"code\":\"1009\"}")).Login("alice", "alice-pass");
            Assert.Equal(ResultState.Fail, noMessage.ResultState);
            Assert.Equal("1009", noMessage.StatusCode);
        }

        [Fact]
        public void LoginByGeneric_GivesToken()
        {
            // When a login type is sent, StubServer requires both attribute objects to hold the
            // user name as a value, so Ok here shows both carry bob.
            var login = NewSso().LoginByGeneric("bob", "bob-pass", "account", "password", "generic", "MB", "ZL");
            Assert.Equal(ResultState.Ok, login.ResultState);
            AssertGatewayAccepts(login.Data, "bob");
        }

        [Fact]
        public void LoginByProxy_GivesTokenOfTheAccessTokensAccount()
        {
            // StubServer maps at-bob to bob, so the token must resolve to bob.
            var login = NewSso().LoginByProxy("at-bob");
            Assert.Equal(ResultState.Ok, login.ResultState);
            AssertGatewayAccepts(login.Data, "bob");
        }

        [Fact]
        public void Logout_EndsTgtAndItsTokens()
        {
            var sso = NewSso();
            var token = sso.Login("alice", "alice-pass").Data;

            // After logout the token still points at its TGT, but StubServer no longer holds that
            // TGT. The refresh therefore fails with 1003, and the gateway answers with token
            // timeout.
            Assert.Equal(ResultState.Ok, sso.Logout().ResultState);
            var flush = sso.GetFlushToken();
            Assert.Equal(ResultState.Fail, flush.ResultState);
            Assert.Equal("1003", flush.StatusCode);
            var post = NewApi("demo-secret").PostForm("/demo/echo", token, null, "a=1");
            Assert.Equal(ResultState.Fail, post.ResultState);
            Assert.Equal(ApiStatusCode.TokenTimeout, post.StatusCode);
        }

        [Fact]
        public void GetFlushToken_GivesNewTokenThatGatewayAccepts()
        {
            var sso = NewSso();
            var token = sso.LoginByProxy("at-alice").Data;

            var flush = sso.GetFlushToken();
            Assert.Equal(ResultState.Ok, flush.ResultState);
            // Each ticket is a new GUID, so the refreshed token differs from the first.
            Assert.NotEqual(token, flush.Data);
            AssertGatewayAccepts(flush.Data, "alice");
        }

        [Fact]
        public void PostForm_ReturnsData_GatewayRefusalCode_NetworkError()
        {
            var token = NewSso().Login("alice", "alice-pass").Data;

            // The note field decodes to a quote, backslash, quote and newline. These must survive
            // StubServer's form parsing and its reply, which is JSON serialized a second time as a
            // string.
            var post = NewApi("demo-secret").PostForm("/demo/echo", token, null, "city=Paris&lang=en&note=%22a%5Cb%22%0A");
            Assert.Equal(ResultState.Ok, post.ResultState);
            var form = JObject.Parse(post.Data)["form"];
            Assert.Equal("Paris", (string)form["city"]);
            Assert.Equal("en", (string)form["lang"]);
            Assert.Equal("\"a\\b\"\n", (string)form["note"]);

            // With the wrong secret the signature differs, so StubServer replies HTTP 401 with
            // SHD-0102; the code must be read from the error body.
            var refused = NewApi("wrong-secret").PostForm("/demo/echo", token, null, "city=Paris");
            Assert.Equal(ResultState.Fail, refused.ResultState);
            Assert.Equal("SHD-0102", refused.StatusCode);

            // Nothing listens on a port that was just freed, so the connection is refused and
            // there is no HTTP reply.
            var unreachable = NewApi("demo-secret", "http://127.0.0.1:" + FreePort())
                .PostForm("/demo/echo", token, null, "city=Paris");
            Assert.Equal(ResultState.Fail, unreachable.ResultState);
            Assert.Equal(ErrorCode.NETWORK_ERROR, unreachable.StatusCode);
        }

        private MockSso NewSso(string url = null)
        {
            // Both key arguments take the server's one public key, whose private half decrypts the
            // password.
            return new MockSso((url ?? _url) + "/sso", _server.PublicKey, _server.PublicKey, "demo-app", "login-key",
                "http://example.local/app", "pc", "mac", "test");
        }

        private ApiRequest NewApi(string appSecret, string url = null)
        {
            return new ApiRequest((url ?? _url) + "/gw", "demo-app", appSecret, "RELEASE", "127.0.0.1", "pc", "device-1", "mac");
        }

        private void AssertGatewayAccepts(string token, string user)
        {
            var post = NewApi("demo-secret").PostForm("/demo/echo", token, null, "a=1");
            Assert.Equal(ResultState.Ok, post.ResultState);
            Assert.Equal(user, (string)JObject.Parse(post.Data)["user"]);
        }

        // A server on a free loopback port that answers its first request with the given body.
        private static string ServeOnce(string body)
        {
            var url = "http://127.0.0.1:" + FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            // Answers the first request whatever its path or method, then closes the listener, so
            // later requests fail.
            listener.GetContextAsync().ContinueWith(context =>
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Result.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Result.Response.Close();
                listener.Close();
            });
            return url;
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is released again before the method
            // returns.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
