/*
 * Logs in against a ticket-based SSO service at _ssoUrl and returns a token for _serviceUrl. Each
 * login path first gets a TGT, by login name and encrypted password (Login), by a generic passport
 * request (LoginByGeneric) or by exchanging an at value (LoginByProxy), and stores it in _curTgt;
 * then GetSt requests an ST for _serviceUrl with that TGT and GetToken exchanges TGT and ST at
 * validationV2 for the token. GetFlushToken repeats the last two steps with the stored TGT, and
 * Logout deletes it on the server and clears it. Private helpers throw exceptions whose message is
 * the raw reply or a small JSON with code and message; Login, LoginByGeneric, Logout and
 * GetFlushToken catch them and HandleError copies code and message into the result, while
 * LoginByProxy lets them propagate.
 */
using System;
using mock.model;
using mock.util;
using mock.util.httpUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mock.sso
{
    /// <summary>
    /// Mock服务
    /// </summary>
    public class MockSso : IMockSso
    {
        #region "私有变量"
        /// <summary>
        /// 应用唯一标识
        /// </summary>
        private readonly string _appKey;
        /// <summary>
        /// Sent as the key form field by GetTgt and GetTgtByGeneric.
        /// </summary>
        private readonly string _loginKey;
        /// <summary>
        /// Client, mac and extInfo go into every request except GetSt's; null values are sent as
        /// empty strings through FormValue.
        /// </summary>
        private readonly string _client;
        private readonly string _mac;
        private readonly string _extInfo;

        /// <summary>
        /// service
        /// </summary>
        private readonly string _serviceUrl;

        /// <summary>
        /// Holds the session TGT; it is set by the login methods and read by logout, refresh and
        /// GetCurrLoginTgt. It is null before any login and after a logout, and instances are not
        /// synchronized across threads.
        /// </summary>
        private string _curTgt;

        /// <summary>
        /// 域名、URL路径
        /// </summary>
        private readonly string _ssoUrl;

        /// <summary>
        /// Public key used to encrypt the password in Login.
        /// </summary>
        private readonly string _ssoPublicKey;

        /// <summary>
        /// Public key used to encrypt the password in LoginByGeneric, separate from the one Login
        /// uses.
        /// </summary>
        private readonly string _validatePublicKey;

        #endregion

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="ssoUrl"></param>
        /// <param name="ssoPublicKey"></param>
        /// <param name="validatePublicKey"></param>
        /// <param name="appKey"></param>
        /// <param name="loginKey"></param>
        /// <param name="serviceUrl"></param>
        /// <param name="client"></param>
        /// <param name="mac"></param>
        /// <param name="extInfo"></param>
        public MockSso(string ssoUrl,string ssoPublicKey,string validatePublicKey,string appKey, string loginKey, string serviceUrl, string client,string mac,string extInfo)
        {
            // Stores the arguments as given, with no checks.
            _ssoUrl = ssoUrl;
            _ssoPublicKey = ssoPublicKey;
            _validatePublicKey = validatePublicKey;
            _appKey = appKey;
            _loginKey = loginKey;
            _serviceUrl = serviceUrl;
            _client = client;
            _mac = mac;
            _extInfo = extInfo;
        }

        /// <summary>
        /// 通过第三方passport的令牌生成mock账号登录后的Token
        /// </summary>
        /// <param name="at"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public ResultModel<string> LoginByProxy(string at, int timeout = 30000)
        {
            // No try block here, so helper exceptions reach the caller; the TGT is stored before
            // GetSt, so if GetSt or GetToken throws, _curTgt already holds the new TGT.
            var result = new ResultModel<string>();
            _curTgt = GetTgtByAt(_ssoUrl, at, _appKey, timeout, _client, _mac, _extInfo);
            string st = GetSt(_ssoUrl, _curTgt, _serviceUrl);
            string token = GetToken(_ssoUrl, _curTgt, st, _appKey, _serviceUrl, timeout, _client, _mac, _extInfo);
            result.Data = token;
            return result;
        }

        /// <summary>
        /// 1、账户、密码直接登录第三方passport生成账户后的TGT
        /// 2、再通过TGT生成mock账号登录后的Token
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="password"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public ResultModel<string> Login(string loginName, string password, int timeout = 30000)
        {
            var result = new ResultModel<string>();
            try
            {
                // Only the password is encrypted; the login name is sent unencrypted in the form.
                var passwordEncrypted = RSAUtil.Encrypt(_ssoPublicKey, password);
                // If GetTgt throws, _curTgt keeps its previous value; if a later step throws, it
                // already holds the new TGT.
                _curTgt = GetTgt(_ssoUrl, loginName, passwordEncrypted, _appKey, timeout, _loginKey, _client, _mac, _extInfo);
                string st = GetSt(_ssoUrl, _curTgt, _serviceUrl);
                string token = GetToken(_ssoUrl, _curTgt, st, _appKey, _serviceUrl, timeout, _client, _mac, _extInfo);
                result.Data = token;
            }
            catch(System.Net.WebException ex)
            {
                result.ResultState = ResultState.Fail;
                result.StatusCode = ErrorCode.NETWORK_ERROR;
                result.Message = ex.Message;
            }
            catch (Exception ex)
            {
                result.ResultState = ResultState.Fail;
                // Failures other than WebException get their code and message from HandleError.
                this.HandleError(ex,result);
            }
            return result;
        }

        /// <summary>
        /// 1、账户、密码直接登录通用Passport生成账户后的TGT
        ///     "type"：登录类型
        ///     "validateUserUrlKey"：通用passport内部的key，用于找到账户验证地址
        ///     "getUserInfoUrlKey"：通用passport内部的key，用于找到账户查找地址
        ///     "validateAccountKey"：账户字段的键名（值来自LoginByGeneric函数loginName的参数）
        ///     "validatePasswordKey"：密码字段的键名（值来自客户端对password密码进行RSA加密后的Value）
        /// 2、再通过TGT生成mock账号登录后的Token
        /// </summary>
        /// <param name="loginName">来自LoginByGeneric函数loginName的参数，如上修饰所述</param>
        /// <param name="password">来自LoginByGeneric函数password的参数，如上修饰所述</param>
        /// <param name="validateAccountKey"></param>
        /// <param name="validatePasswordKey"></param>
        /// <param name="loginType"></param>
        /// <param name="validateUserUrlKeyValue"></param>
        /// <param name="getUserInfoUrlKeyValue"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public ResultModel<string> LoginByGeneric(string loginName, string password,
            string validateAccountKey, string validatePasswordKey, string loginType,
            string validateUserUrlKeyValue, string getUserInfoUrlKeyValue,
            int timeout = 30000)
        {
            var result = new ResultModel<string>();
            try
            {
                // Same pipeline as Login, but the password is encrypted with the separate
                // validation key.
                var passwordEncrypted = RSAUtil.Encrypt(_validatePublicKey, password);

                // With validateAccountKey "account", validatePasswordKey "pwd" and loginName "u1"
                // this becomes {"validateUserUrlKey":"<value>","account":"u1","pwd":"<cipher>"} on
                // one line; a caller key equal to validateUserUrlKey overwrites that entry.
                var genericValidateUserAttributesObject = new JObject();
                genericValidateUserAttributesObject["validateUserUrlKey"] = validateUserUrlKeyValue;
                genericValidateUserAttributesObject[validateAccountKey] = loginName;
                genericValidateUserAttributesObject[validatePasswordKey] = passwordEncrypted;
                var genericValidateUserAttributes = genericValidateUserAttributesObject.ToString(Formatting.None);
                // Carries the same account and encrypted password entries, keyed beside
                // getUserInfoUrlKey instead of validateUserUrlKey.
                var genericUserInfoAttributesObject = new JObject();
                genericUserInfoAttributesObject["getUserInfoUrlKey"] = getUserInfoUrlKeyValue;
                genericUserInfoAttributesObject[validateAccountKey] = loginName;
                genericUserInfoAttributesObject[validatePasswordKey] = passwordEncrypted;
                var genericUserInfoAttributes = genericUserInfoAttributesObject.ToString(Formatting.None);
                // Both JSON texts travel as extra form fields next to the plain login fields,
                // built in GetTgtByGeneric.
                _curTgt = GetTgtByGeneric(_ssoUrl, loginName, passwordEncrypted, _appKey, timeout, _loginKey
                    , _client, _mac, _extInfo, loginType, genericValidateUserAttributes, genericUserInfoAttributes);
                string st = GetSt(_ssoUrl, _curTgt, _serviceUrl);
                string token = GetToken(_ssoUrl, _curTgt, st, _appKey, _serviceUrl, timeout, _client, _mac, _extInfo);
                result.Data = token;
            }
            catch (System.Net.WebException ex)
            {
                result.ResultState = ResultState.Fail;
                result.StatusCode = ErrorCode.NETWORK_ERROR;
                result.Message = ex.Message;
            }
            catch (Exception ex)
            {
                result.ResultState = ResultState.Fail;
                this.HandleError(ex,result);
            }
            return result;
        }

        /// <summary>
        /// 退出mock账号登录
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public ResultModel<string> Logout(int timeout = 3000)
        {
            // Default timeout here is 3000, a tenth of the login methods' default.
            var result = new ResultModel<string>();
            try
            {
                HttpProxyReturnString postResult;
                using (var httpProxy = new HttpProxy(timeout))
                {
                    // With no stored TGT, FormValue sends an empty tgt field.
                    postResult = httpProxy.PostForm(string.Format("{0}/deleteTgt", _ssoUrl),
                        string.Format("tgt={0}&client={1}&mac={2}&extInfo={3}", FormValue(_curTgt), FormValue(_client), FormValue(_mac), FormValue(_extInfo)));
                }
                if (postResult.ReturnStatusCode == System.Net.HttpStatusCode.OK)
                {
                    // Unlike ApiRequest, the body is parsed directly as a JSON object and the
                    // success key is code rather than statusCode.
                    var jsonValue = JObject.Parse(postResult.ReturnData);
                    // A reply without code makes ToString throw on null, which ends in HandleError
                    // with LOCAL_INNER_ERROR.
                    var code = jsonValue.GetValue("code").ToString();
                    // Only code "1" clears _curTgt; on any other code or failure the TGT is kept
                    // and remains available to a retry.
                    if (code == "1")
                    {
                        result.ResultState = ResultState.Ok;
                        _curTgt = null;
                    }
                    else
                    {
                        result.ResultState = ResultState.Fail;
                        result.StatusCode = code;
                        // The null-conditional leaves Message null when the reply has no message.
                        result.Message = jsonValue.GetValue("message")?.ToString();
                    }
                }
                else
                {
                    result.ResultState = ResultState.Fail;
                    // The numeric HTTP status becomes StatusCode, so a 502 gives "502".
                    result.StatusCode = ((int) postResult.ReturnStatusCode).ToString();
                    result.Message = string.Format("{0}API Result Data:{1}", postResult.ExceptionMessage,
                        postResult.ExceptionData);
                }
            }
            catch (System.Net.WebException ex)
            {
                result.ResultState = ResultState.Fail;
                result.StatusCode = ErrorCode.NETWORK_ERROR;
                result.Message = ex.Message;
            }
            catch (Exception ex)
            {
                result.ResultState = ResultState.Fail;
                this.HandleError(ex,result);
            }
            return result;
        }

        /// <summary>
        /// 获取登录后的与_serviceUrl对应的刷新Token
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public ResultModel<string> GetFlushToken(int timeout = 3000)
        {
            var result = new ResultModel<string>();
            try
            {
                // Needs a TGT stored by an earlier login; with _curTgt null the ST request goes to
                // getTickets/ with an empty segment and the outcome rests on the server's reply.
                string st = GetSt(_ssoUrl, _curTgt, _serviceUrl);
                string token = GetToken(_ssoUrl, _curTgt, st, _appKey, _serviceUrl, timeout, _client, _mac, _extInfo);
                result.Data = token;
            }
            catch (System.Net.WebException ex)
            {
                result.ResultState = ResultState.Fail;
                result.StatusCode = ErrorCode.NETWORK_ERROR;
                result.Message = ex.Message;
            }
            catch (Exception ex)
            {
                result.ResultState = ResultState.Fail;
                this.HandleError(ex,result);
            }
            return result;
            
        }

        /// <summary>
        /// 获取当前应用登录后的Tgt
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public ResultModel<string> GetCurrLoginTgt(int timeout = 3000)
        {
            var result = new ResultModel<string>();
            try
            {
                // Makes no request; the value is null before any login and after a successful
                // logout.
                result.Data = _curTgt;
            }
            catch (System.Net.WebException ex)
            {
                result.ResultState = ResultState.Fail;
                result.StatusCode = ErrorCode.NETWORK_ERROR;
                result.Message = ex.Message;
            }
            catch (Exception ex)
            {
                result.ResultState = ResultState.Fail;
                this.HandleError(ex,result);
            }
            return result;
        }
        #region "私有函数"
        /// <summary>
        /// 生成Tgt
        /// </summary>
        /// <param name="url"></param>
        /// <param name="loginName"></param>
        /// <param name="password"></param>
        /// <param name="appKey"></param>
        /// <param name="timeout"></param>
        /// <param name="key"></param>
        /// <param name="client"></param>
        /// <param name="mac"></param>
        /// <returns></returns>
        private string GetTgt(string url, string loginName, string password, string appKey, int timeout, string key, string client,string mac,string extInfo)
        {
            HttpProxyReturnString postResult;
            using (var httpProxy = new HttpProxy(timeout))
            {
                // Every value passes through FormValue, so reserved characters are percent-encoded
                // and nulls become empty fields.
                postResult = httpProxy.PostForm(string.Format("{0}/getTickets", url),
                  string.Format("username={0}&password={1}&key={2}&appId={3}&client={4}&mac={5}&extInfo={6}", FormValue(loginName), FormValue(password), FormValue(key), FormValue(appKey), FormValue(client), FormValue(mac), FormValue(extInfo)));
            }

            // On success the reply's data member is returned as text, which the callers store as
            // the TGT.
            return this.HandleResult(postResult);
        }

        /// <summary>
        /// 通过第三方passport的令牌生成mock账号登录后的Token
        /// </summary>
        /// <param name="url"></param>
        /// <param name="at"></param>
        /// <param name="appKey"></param>
        /// <param name="timeout"></param>
        /// <param name="client"></param>
        /// <param name="mac"></param>
        /// <param name="extInfo"></param>
        /// <returns></returns>
        private string GetTgtByAt(string url, string at, string appKey, int timeout, string client, string mac, string extInfo)
        {
            HttpProxyReturnString postResult;
            using (var httpProxy = new HttpProxy(timeout))
            {
                // Posts to the api endpoint with the fixed method name sso.login.single.at; this
                // reply uses a different success code, checked by HandleAtResult.
                postResult = httpProxy.PostForm(string.Format("{0}/api", url),
                  string.Format("method={0}&at={1}&appId={2}&client={3}&mac={4}&extInfo={5}", "sso.login.single.at", FormValue(at), FormValue(appKey), FormValue(client), FormValue(mac), FormValue(extInfo)));
            }

            return this.HandleAtResult(postResult);
        }

        /// <summary>
        /// 生成Tgt
        /// 参数type=generic,可以传入genericValidateUserAttributes,genericUserInfoAttributes,筛选账户加密字段用于认证，一般为直接输入账户密码
        /// </summary>
        /// <param name="url"></param>
        /// <param name="loginName"></param>
        /// <param name="password"></param>
        /// <param name="appKey"></param>
        /// <param name="timeout"></param>
        /// <param name="key"></param>
        /// <param name="client"></param>
        /// <param name="mac"></param>
        /// <param name="extInfo"></param>
        /// <param name="type"></param>
        /// <param name="genericValidateUserAttributes">{'validateUserUrlKey': 'MB', '账户字段': '账户名', '密码字段': '*****'}</param>
        /// <param name="genericUserInfoAttributes">{'getUserInfoUrlKey': 'ZL', '账户字段': '账户名'}</param>
        /// <returns></returns>
        private string GetTgtByGeneric(string url, string loginName, string password, string appKey, int timeout, string key, string client, string mac, string extInfo
            , string type, string genericValidateUserAttributes, string genericUserInfoAttributes)
        {
            HttpProxyReturnString postResult;
            using (var httpProxy = new HttpProxy(timeout))
            {
                // Each part but the last ends with an ampersand, so plain concatenation gives one
                // form body such as
                // username=u1&password=...&key=k&appId=...&type=...&genericValidateUserAttributes=....
                var postStr = string.Format("username={0}&password={1}&key={2}&", FormValue(loginName), FormValue(password), FormValue(key));
                //协议参数
               string protocolParam = string.Format("appId={0}&client={1}&mac={2}&extInfo={3}&type={4}&", FormValue(appKey), FormValue(client), FormValue(mac), FormValue(extInfo), FormValue(type));
               //Passport特定的数据格式对应passport
                string specialParam = string.Format("genericValidateUserAttributes={0}&genericUserInfoAttributes={1}", FormValue(genericValidateUserAttributes), FormValue(genericUserInfoAttributes));
                postResult = httpProxy.PostForm(string.Format("{0}/getTickets", url), postStr + protocolParam + specialParam);
            }

            return this.HandleResult(postResult);
        }

        private string GetSt(string url, string tgt, string serviceUrl)
        {
            HttpProxyReturnString postResult;
            // Uses HttpProxy's default timeout rather than the caller's, and the TGT goes into the
            // URL path as is, without FormValue.
            using (var httpProxy = new HttpProxy())
            {
                postResult = httpProxy.PostForm(string.Format("{0}/getTickets/{1}", url, tgt),
                    string.Format("service={0}", FormValue(serviceUrl)));
            }

            // The reply's data member is returned as the ST.
            return this.HandleResult(postResult);
        }

        private string GetToken(string url, string tgt, string st, string appKey, string serviceUrl, int timeout, string client, string mac, string extInfo)
        {
            HttpProxyReturnString result;
            using (var httpProxy = new HttpProxy(timeout))
            {
                // A GET with every value in the query string; the URL part already ends in a
                // question mark, so the parameters follow directly.
                result = httpProxy.GetString(string.Format("{0}/validationV2?",url) +
    string.Format("tgt={0}&st={1}&service={2}&appKey={3}&client={4}&mac={5}&extInfo={6}", FormValue(tgt), FormValue(st), FormValue(serviceUrl), FormValue(appKey), FormValue(client), FormValue(mac), FormValue(extInfo)));
            }

            if (result.ReturnStatusCode == System.Net.HttpStatusCode.OK)
            {
                var jsonValue = JObject.Parse(result.ReturnData);
                // Code is read before data, so a reply without code throws here.
                var code = jsonValue.GetValue("code").ToString();

                // data is null here when it is not an object, as on a failure reply.
                var data = jsonValue.GetValue("data") as JObject;
                if (code == "1")
                {
                    return data.GetValue("token").ToString();
                }
                // The raw reply becomes the exception message, which HandleError reads back:
                // {"code":"2","message":"bad"} gives StatusCode "2" and Message "bad".
                throw new Exception(result.ReturnData);
            }
            // A non-200 status is wrapped as JSON so HandleError reads it like a server reply; a
            // 500 gives code "500" with the proxy's exception message and body.
            var jsonObjectex = new JObject();
            jsonObjectex["code"] = ((int) result.ReturnStatusCode).ToString();
            jsonObjectex["message"] = string.Format("{0}API Result Data:{1}", result.ExceptionMessage,
                result.ExceptionData);
            throw new Exception(JsonConvert.SerializeObject(jsonObjectex));
        }

        private string HandleResult(HttpProxyReturnString result)
        {
            if (result.ReturnStatusCode == System.Net.HttpStatusCode.OK)
            {
                var jsonValue = JObject.Parse(result.ReturnData);
                var code = jsonValue.GetValue("code").ToString();
                if (code == "1")
                {
                    // A string data value comes back without quotes; an object comes back as its
                    // indented JSON text.
                    return jsonValue.GetValue("data").ToString();
                }
                throw new Exception(result.ReturnData);
            }
            var jsonObjectex = new JObject();
            jsonObjectex["code"] = ((int)result.ReturnStatusCode).ToString();
            jsonObjectex["message"] = string.Format("{0}API Result Data:{1}", result.ExceptionMessage,
                result.ExceptionData);
            throw new Exception(JsonConvert.SerializeObject(jsonObjectex));
        }

        private string HandleAtResult(HttpProxyReturnString result)
        {
            if (result.ReturnStatusCode == System.Net.HttpStatusCode.OK)
            {
                var jsonValue = JObject.Parse(result.ReturnData);
                var code = jsonValue.GetValue("code").ToString();
                // This endpoint signals success with the text success rather than "1".
                if (code == "success")
                {
                    // Works whether data is a nested object or a string holding JSON: ToString
                    // yields JSON text in the first case and the raw string in the second, and
                    // both parse.
                    JObject jsonObject = JObject.Parse(jsonValue.GetValue("data").ToString());
                    return jsonObject.GetValue("tgt").ToString();
                }
                throw new Exception(result.ReturnData);
            }
            var jsonObjectex = new JObject();
            jsonObjectex["code"] = ((int)result.ReturnStatusCode).ToString();
            jsonObjectex["message"] = string.Format("{0}API Result Data:{1}", result.ExceptionMessage,
                result.ExceptionData);
            throw new Exception(JsonConvert.SerializeObject(jsonObjectex));
        }

        private static string FormValue(string value)
        {
            // Percent-encodes so values survive in form bodies and query strings, e.g. "a b&c"
            // becomes "a%20b%26c"; null becomes an empty string.
            return value == null ? string.Empty : Uri.EscapeDataString(value);
        }

        private void HandleError(Exception ex,ResultModel<string> resultModel)
        {
            // A message is read as a server reply only when "code" appears after position 0 and it
            // parses as JSON with a "code" key; a reply without "message" leaves Message null.
            JObject jsonValue = null;
            if (ex.Message.IndexOf("code", StringComparison.Ordinal) > 0)
            {
                try
                {
                    jsonValue = JObject.Parse(ex.Message);
                }
                catch (JsonReaderException)
                {
                }
            }
            if (jsonValue?.GetValue("code") != null)
            {
                resultModel.StatusCode = jsonValue.GetValue("code").ToString();
                resultModel.Message = jsonValue.GetValue("message")?.ToString();
            }
            else
            {
                // Anything else, such as a failed encryption or a null reference, keeps its own
                // message with LOCAL_INNER_ERROR.
                resultModel.Message = ex.Message;
                resultModel.StatusCode = ErrorCode.LOCAL_INNER_ERROR;
            }
        }
        #endregion
    }
}
