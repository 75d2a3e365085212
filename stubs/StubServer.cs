// Stand-in for the SSO server (under /sso) and the API gateway (under /gw) that MockSso and
// ApiRequest talk to; neither real server can be had here. Every answer is computed from the
// request and the tickets issued so far, kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mock.stubs
{
    public class StubServer : IDisposable
    {
        /// <summary>
        /// 应用：appKey -> appSecret
        /// </summary>
        private static readonly Dictionary<string, string> Apps = new Dictionary<string, string>
        {
            {"demo-app", "demo-secret"},
        };

        /// <summary>
        /// 账户：用户名 -> 密码
        /// </summary>
        private static readonly Dictionary<string, string> Accounts = new Dictionary<string, string>
        {
            {"alice", "alice-pass"},
            {"bob", "bob-pass"},
        };

        /// <summary>
        /// 第三方passport的access token -> 用户名
        /// </summary>
        private static readonly Dictionary<string, string> AccessTokens = new Dictionary<string, string>
        {
            {"at-alice", "alice"},
            {"at-bob", "bob"},
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly RSA _privateKey = RSA.Create();

        // Live TGT -> user; ST -> the TGT and service it was issued for; token -> its TGT.
        private readonly Dictionary<string, string> _tgts = new Dictionary<string, string>();
        private readonly Dictionary<string, (string Tgt, string Service)> _sts = new Dictionary<string, (string, string)>();
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();

        public StubServer(string prefix)
        {
            using (var reader = new StreamReader(typeof(StubServer).Assembly.GetManifestResourceStream("sso-private.pem")))
            {
                _privateKey.ImportFromPem(reader.ReadToEnd());
            }
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// The public key that matches the private key, as Base64 SubjectPublicKeyInfo.
        /// </summary>
        public string PublicKey => Convert.ToBase64String(_privateKey.ExportSubjectPublicKeyInfo());

        // One request at a time, so the ticket tables need no locks.
        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                (int Status, string Body) reply;
                try
                {
                    reply = Handle(context.Request);
                }
                catch (Exception ex)
                {
                    reply = (500, ex.Message);
                }
                var bytes = Encoding.UTF8.GetBytes(reply.Body);
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = "application/json; charset=UTF-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, string) Handle(HttpListenerRequest request)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var form = HttpUtility.ParseQueryString(body);
            var path = request.Url.AbsolutePath;
            if (request.HttpMethod == "POST" && path.StartsWith("/gw/"))
            {
                return Gateway(request.Headers, path.Substring("/gw".Length), body, form);
            }
            if (path.StartsWith("/sso/getTickets/"))
            {
                return GetSt(Uri.UnescapeDataString(path.Substring("/sso/getTickets/".Length)), form["service"]);
            }
            switch (path)
            {
                case "/sso/getTickets":
                    return GetTgt(form);
                case "/sso/validationV2":
                    return Validate(request.QueryString);
                case "/sso/deleteTgt":
                    _tgts.Remove(form["tgt"] ?? "");
                    return SsoReply("1", "logged out");
                case "/sso/api":
                    return LoginByAt(form);
            }
            return (404, "not found: " + path);
        }

        // A failure reply has no "data".
        private static string Reply(string codeName, string code, string message, JToken data)
        {
            var reply = new JObject { [codeName] = code, ["message"] = message };
            if (data != null)
            {
                reply["data"] = data;
            }
            return reply.ToString(Formatting.None);
        }

        #region SSO

        private (int, string) GetTgt(NameValueCollection form)
        {
            var user = form["username"] ?? "";
            if (!Accounts.TryGetValue(user, out var password) || Decrypt(form["password"]) != password)
            {
                return SsoReply("1001", "invalid user name or password");
            }
            // A generic login sends the type and the two attribute objects, each holding the user.
            if (form["type"] != null
                && !(HoldsUser(form["genericValidateUserAttributes"], user) && HoldsUser(form["genericUserInfoAttributes"], user)))
            {
                return SsoReply("1002", "generic attributes do not hold the user");
            }
            return SsoReply("1", "ok", NewTgt(user));
        }

        private (int, string) GetSt(string tgt, string service)
        {
            if (!_tgts.ContainsKey(tgt))
            {
                return SsoReply("1003", "TGT is not valid");
            }
            var st = NewTicket("ST");
            _sts[st] = (tgt, service);
            return SsoReply("1", "ok", st);
        }

        private (int, string) Validate(NameValueCollection query)
        {
            // An ST serves once, for the TGT and service it was issued to, while that TGT lives.
            if (!_sts.Remove(query["st"] ?? "", out var issued)
                || issued.Tgt != query["tgt"] || issued.Service != query["service"] || !_tgts.ContainsKey(issued.Tgt))
            {
                return SsoReply("1004", "ST is not valid");
            }
            var token = NewTicket("TK");
            _tokens[token] = issued.Tgt;
            return SsoReply("1", "ok", new JObject { ["token"] = token });
        }

        private (int, string) LoginByAt(NameValueCollection form)
        {
            if (form["method"] != "sso.login.single.at" || !AccessTokens.TryGetValue(form["at"] ?? "", out var user))
            {
                return SsoReply("1005", "access token is not valid");
            }
            return SsoReply("success", "ok", new JObject { ["tgt"] = NewTgt(user) });
        }

        private string Decrypt(string cipher)
        {
            return Encoding.UTF8.GetString(_privateKey.Decrypt(Convert.FromBase64String(cipher ?? ""), RSAEncryptionPadding.Pkcs1));
        }

        private static bool HoldsUser(string attributes, string user)
        {
            try
            {
                return JObject.Parse(attributes ?? "").Properties().Any(p => p.Value.ToString() == user);
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }

        private string NewTgt(string user)
        {
            var tgt = NewTicket("TGT");
            _tgts[tgt] = user;
            return tgt;
        }

        private static string NewTicket(string kind)
        {
            return kind + "-" + Guid.NewGuid().ToString("N");
        }

        private static (int, string) SsoReply(string code, string message, JToken data = null)
        {
            return (200, Reply("code", code, message, data));
        }

        #endregion

        #region Gateway

        private (int, string) Gateway(NameValueCollection headers, string relativeUrl, string body, NameValueCollection form)
        {
            var appId = headers["S-Auth-AppId"];
            if (!Apps.TryGetValue(appId ?? "", out var secret))
            {
                return (401, GatewayReply("SHD-0101", "unknown app"));
            }
            var contentMd5 = headers["S-Content-MD5"];
            var signed = string.Join("|", new[] { relativeUrl, headers["S-Auth-Nonce"], headers["S-Auth-Timestamp"], appId, contentMd5 }
                .Where(part => !string.IsNullOrEmpty(part)));
            var signature = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(signed)));
            if (headers["S-Auth-Signature"] != signature)
            {
                return (401, GatewayReply("SHD-0102", "signature mismatch"));
            }
            var bodyMd5 = body.Length == 0 ? null : Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(body)));
            if (contentMd5 != bodyMd5)
            {
                return (401, GatewayReply("SHD-0103", "content MD5 mismatch"));
            }
            // The reply envelope goes out serialized once more as a JSON string.
            if (!_tokens.TryGetValue(headers["S-Auth-Token"] ?? "", out var tgt) || !_tgts.TryGetValue(tgt, out var user))
            {
                return (200, JsonConvert.SerializeObject(GatewayReply("SHD-0112", "token timeout")));
            }
            var fields = new JObject();
            foreach (var key in form.AllKeys)
            {
                fields[key] = form[key];
            }
            var data = new JObject { ["form"] = fields, ["user"] = user };
            return (200, JsonConvert.SerializeObject(GatewayReply("1", "ok", data)));
        }

        private static string GatewayReply(string statusCode, string message, JToken data = null)
        {
            return Reply("statusCode", statusCode, message, data);
        }

        #endregion

        public void Dispose()
        {
            _listener.Close();
            _privateKey.Dispose();
        }
    }
}
