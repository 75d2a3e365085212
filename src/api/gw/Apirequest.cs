/*
 * Sends signed form POSTs to an API gateway and reports each reply as a ResultModel<string>.
 * PostForm asks GetWrapFixedHead for the signed headers: app id, a fresh nonce, a millisecond
 * timestamp, a body MD5 when there is a body, and a signature that SignParam computes with the app
 * secret. PostForm then adds the caller's token and the client identity headers, posts through
 * HttpProxy and unwraps the gateway JSON. Constructor values are read-only and nonce and timestamp
 * are made per call, so calls need no set order. Errors are caught and returned in the result, not
 * thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using mock.api.gw.constant;
using mock.model;
using mock.model.api.gw;
using mock.util;
using mock.util.httpUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mock.api.gw
{
    /// <summary>
    /// 开放平台和API网关提供的服务类。
    /// 包括WebApi接口调用、获取用户信息等功能
    /// </summary>
    public class ApiRequest:IApiRequest
    {
        #region "API访问相关参数"
        /// <summary>
        /// Set once by the constructor; the stage, app key and client fields become request
        /// headers, while the secret only keys the signature.
        /// </summary>
        private readonly string _authStage;
        private readonly string _apiRootUrl;
        private readonly string _appKey;
        private readonly string _appSecret;
        private readonly string _clientType;

        private readonly string _clientIp;
        private readonly string _deviceId;
        private readonly string _mac;
        private readonly string _extInfo;

        /// <summary>
        /// Fixed values written into the SDK agent, SDK version and auth version headers of every
        /// request.
        /// </summary>
        private readonly string _sdkAgent = "C# agent";
        private readonly string _sdkVersion = "1.0";
        private readonly string _authVersion = "1";
        #endregion

        #region 构造函数
        /// <summary>
        /// Stores the arguments as given, with no checks; a null value is placed in the header
        /// dictionary as null.
        /// </summary>
        public ApiRequest(string apiRootUrl,
            string appKey,
            string appSecret,
            string authStage,
            string clientIp,
            string clientType,
            string deviceId,
            string mac)
        {

            _apiRootUrl = apiRootUrl;
            _appKey = appKey;
            _appSecret = appSecret;
            _authStage = authStage;
            _clientType = clientType;
            _clientIp = clientIp;
            _deviceId = deviceId;
            _mac = mac;
        }
        #endregion

        #region WebApi接口访问

        /// <summary>
        /// 以表单方式访问API接口
        /// 缺省的请求Http头：
        /// Content-Type：application/x-www-form-urlencoded; charset=UTF-8
        /// Accept：application/json
        /// </summary>
        /// <param name="relativeUrl">相对URL</param>
        /// <param name="param">参数，必须是一个标准 url 格式字符串，例如 a=xxx&b=vvvv</param>
        /// <param name="extInfo"></param>
        /// <param name="timeout"></param>
        /// <param name="token"></param>
        /// <returns>可包装的通用实体，其中Message属性中填充的是有返回的正确数据或错误码和错误信息</returns>
        public ResultModel<string> PostForm(string relativeUrl,string token, string extInfo, string param = null, int timeout = 30000)
        {
            // The success path sets only Data, so the other members keep the defaults ResultModel
            // gives them.
            var result = new ResultModel<string>();
            try
            {
                //生成头部信息
                IDictionary<string, string> wrapFixedHead = GetWrapFixedHead(relativeUrl, param);
                // None of these names match a key GetWrapFixedHead adds, so Add does not throw on
                // duplicates; these headers are not covered by the signature.
                wrapFixedHead.Add("S-Auth-Token",token);
                wrapFixedHead.Add("S-Auth-ClientType",_clientType);
                wrapFixedHead.Add("S-Auth-DeviceId",_deviceId);
                wrapFixedHead.Add("S-Auth-Mac",_mac);
                wrapFixedHead.Add("S-Auth-ClientIp",_clientIp);
                wrapFixedHead.Add("S-Auth-ExtInfo", extInfo);
                //发送获取请求
                HttpProxyReturnString postResult;
                using (var httpProxy = new HttpProxy(timeout))
                {
                    // The URL is plain concatenation, so root and relativeUrl must meet with
                    // exactly one slash, and relativeUrl must be the same string that was signed.
                    postResult = httpProxy.PostData(
                   _apiRootUrl + relativeUrl,
                   wrapFixedHead,
                   param);
                }
                // Only 200 counts as success; any other status takes the failure branch even when
                // the body holds gateway JSON.
                if (postResult.ReturnStatusCode == System.Net.HttpStatusCode.OK)
                {
                    #region  转换返回数据
                    string mes = postResult.ReturnData;
                    // The body arrives as a JSON string literal wrapping the real object; reading it
                    // as a JSON string drops the outer quotes and undoes its escapes. A body that
                    // is not such a literal throws or yields null, and becomes LOCAL_INNER_ERROR.
                    mes = JsonConvert.DeserializeObject<string>(mes);
                    // Ordinal search; a JSON object starts with a brace, so any occurrence lies
                    // past index 0, and a body without the key is treated as a success.
                    if (mes.IndexOf("statusCode", StringComparison.Ordinal) > 0)
                    {
                        var jsonValue = JObject.Parse(mes);
                        var code = jsonValue.GetValue("statusCode").ToString();
                        // Compared as text: a JSON 1 or "1" both give "1", while "01" counts as a
                        // failure.
                        if (code == "1")
                        {
                            var respModel = JsonConvert.DeserializeObject<ApiResultModel>(mes);
                            // The data member is re-serialized: a reply with data {"id":5} yields
                            // Data {"id":5}, and a missing data yields the text null.
                            result.Data = JsonConvert.SerializeObject(respModel.data);
                        }
                        else
                        {
                            result.ResultState = ResultState.Fail;
                            result.StatusCode = code;
                            // A failure reply without message makes ToString throw on null, and
                            // the general catch then replaces this result with LOCAL_INNER_ERROR.
                            result.Message = jsonValue.GetValue("message").ToString();
                        }
                    }
                    else
                    {
                        var respModel = JsonConvert.DeserializeObject<ApiResultModel>(mes);
                        result.Data = JsonConvert.SerializeObject(respModel.data);
                    }
                    #endregion
                }
                else
                {
                    result.ResultState = ResultState.Fail;
                    // A gateway statusCode in the error body wins over the HTTP status; a 404
                    // whose body lacks the key yields StatusCode "404".
                    if (postResult.ExceptionData.IndexOf("statusCode", StringComparison.Ordinal) > 0)
                    {
                        var jsonValue = JObject.Parse(postResult.ExceptionData);
                        var code = jsonValue.GetValue("statusCode").ToString();
                        result.StatusCode = code;
                    }
                    else
                    {
                        result.StatusCode = ((int)postResult.ReturnStatusCode).ToString();
                    }
                    result.Message = string.Format("{0}API Result Data:{1}", postResult.ExceptionMessage, postResult.ExceptionData);
                }
            }
            catch (System.Net.WebException ex)
            {
                // WebException is caught first so network failures get NETWORK_ERROR rather than
                // LOCAL_INNER_ERROR.
                result.ResultState = ResultState.Fail;
                result.StatusCode = ErrorCode.NETWORK_ERROR;
                result.Message = ex.Message;
            }
            catch (Exception ex)
            {
                result.ResultState = ResultState.Fail;
                result.Message = ex.Message;
                result.StatusCode = ErrorCode.LOCAL_INNER_ERROR;
            }
            return result;
        }
        #endregion


        #region 安全相关操作

        /// <summary>
        /// 构造请求的头部信息
        /// </summary>
        /// <param name="formBody">请求参数（form类型）</param>
        /// <param name="relativeUrl">请求的url（form类型）</param>
        /// <returns></returns>
        private IDictionary<string, string> GetWrapFixedHead(string relativeUrl, string formBody)
        {
            IDictionary<string, string> wrapFixedHead = new Dictionary<string, string>();
            wrapFixedHead.Add(SdkConstant.SDK_AGENT, _sdkAgent);
            wrapFixedHead.Add(SdkConstant.SDK_VERSION, _sdkVersion);
            wrapFixedHead.Add(SdkConstant.AUTH_APPID, _appKey);
            // A new GUID per request gives each request its own nonce; format N yields 32 hex
            // digits.
            Guid guidNonce = Guid.NewGuid();
            //不采用短横线连在一起的GUID
            string authNonce = guidNonce.ToString("N");
            wrapFixedHead.Add(SdkConstant.AUTH_NONCE, authNonce);
            DateTime date = DateTime.Now;
            // Milliseconds since the Unix epoch in UTC; TotalMilliseconds is a double, so the text
            // may carry a fraction such as 123.4567.
            TimeSpan ts = date.ToUniversalTime() - new DateTime(1970, 1, 1);
            double dTimestamp = ts.TotalMilliseconds;
            //格式不依赖客户端的语言环境
            string authTimestamp = dTimestamp.ToString(CultureInfo.InvariantCulture);
            wrapFixedHead.Add(SdkConstant.AUTH_TIMESTAMP, authTimestamp);
            //生成签名
            string contentMd5 = null;
            // With a null or empty body no MD5 header is sent and contentMd5 stays null, which
            // SignParam then drops.
            if (!string.IsNullOrEmpty(formBody))
            {
                var md5To16Bytes = CommonUtil.GetMd5To16Bytes(formBody);
                contentMd5 = Convert.ToBase64String(md5To16Bytes);
                wrapFixedHead.Add(SdkConstant.CONTENT_MD5, contentMd5);
            }

            // Empty, so SignParam skips it and the signature carries no group id; no group id
            // header is added either.
            string groupId = "";
            // The signed values come from the same variables placed in the headers, so header and
            // signature stay consistent.
            string authSignature = SignParam(_appSecret, relativeUrl,
                groupId,
                authNonce, authTimestamp, _appKey,
                 contentMd5);
            // Stage and version are added after signing and are not covered by the signature.
            wrapFixedHead.Add(SdkConstant.AUTH_SIGNATURE, authSignature);
            wrapFixedHead.Add(SdkConstant.AUTH_STAGE, _authStage);          
            wrapFixedHead.Add(SdkConstant.AUTH_VERSION, _authVersion);
            return wrapFixedHead;
        }

        /// <summary>
        /// 计算签名接口:通过传入的协议头部参数和请求参数，根据约定的算法生成签名
        /// 生成的签名不包含GroupId，如果过滤器和服务器端约定了需要校验GroupId，则将校验失败 
        /// 应用开发者一旦选择剔除了此功能，则将在该对象生命周期内生效，即，对该对象的所有请求不在进行GroupId校验  
        /// </summary>
        /// <param name="appSecret">应用程序秘钥</param>
        /// <param name="relativeUrl">相对URL</param>
        /// <param name="authRandomKey">全局唯一随机串</param>
        /// <param name="authNonce">头部：nonce认证信息</param>
        /// <param name="authTimestamp">头部：时间戳认证信息</param>
        /// <param name="authAppId">应用唯一标识</param>
        /// <param name="contentMd5Base64">请求参数的md5结果（前提是http方法为put、post且请求参数非空,否则该参数为空）</param>
        /// <returns></returns>
        private string SignParam(string appSecret, string relativeUrl, string authRandomKey,
            string authNonce, string authTimestamp, string authAppId, string contentMd5Base64)
        {
            // Fixed order: URL, random key, nonce, timestamp, app id, body MD5; the verifier must
            // join the same fields in the same order.
            IList<string> signatures = new List<string>();
            signatures.Add(relativeUrl);
            signatures.Add(authRandomKey);
            signatures.Add(authNonce);
            signatures.Add(authTimestamp);
            signatures.Add(authAppId);
            signatures.Add(contentMd5Base64);

            ArrayList arrayList = new ArrayList();
            foreach (string item in signatures)
            {
                // Null and empty entries are dropped so no empty segments appear: URL /a, nonce n,
                // timestamp t, app id k and no body give /a|n|t|k.
                if (!string.IsNullOrEmpty(item))
                {
                    arrayList.Add(item);
                }
            }
            string[] values = (string[])arrayList.ToArray(typeof(string));
            string signedString = string.Join("|", values);
            // The joined string and the app secret go to CommonUtil.EncryptSha256AndBase64, whose
            // output becomes the signature header value.
            string result = CommonUtil.EncryptSha256AndBase64(signedString, appSecret);
            return result;
        }

        #endregion

    }
}
