/*
 * Sends HTTP requests through HttpWebRequest. PostForm hands an empty header set to PostData,
 * which builds the request in CreateRequest, writes the body and passes it to Send. An HTTP error
 * status arrives as a WebException carrying a response; Send catches it and returns the status and
 * body. A WebException with no response, such as a refused connection or a timeout, goes up to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using mock.api.gw.constant;

namespace mock.util.httpUtils
{
    /// <summary>
    /// HTTP访问代理。
    /// A refused connection or a timeout is thrown as WebException; an HTTP error reply is returned
    /// with its status and body.
    /// </summary>
    public class HttpProxy : IDisposable
    {
        /// <summary>
        /// Milliseconds; used as both Timeout and ReadWriteTimeout of every request.
        /// </summary>
        private readonly int _timeout;

        public HttpProxy() : this(30000)
        {
        }

        public HttpProxy(int timeout)
        {
            _timeout = timeout;
        }

        /// <summary>
        /// 以POST方式发送数据，附带给定的Http头
        /// </summary>
        public HttpProxyReturnString PostData(string url, IDictionary<string, string> headers, string body)
        {
            var request = CreateRequest(url, "POST");
            foreach (var header in headers)
            {
                request.Headers[header.Key] = header.Value;
            }
            request.ContentType = HttpConstant.CONTENT_TYPE_FORM;
            request.Accept = HttpConstant.CONTENT_TYPE_JSON;
            // A null body is sent as empty, with ContentLength 0.
            var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
            // The length must count bytes, not characters: "é" is one character but two UTF-8
            // bytes.
            request.ContentLength = bytes.Length;
            // The request stream is closed before GetResponse; only after that is the request
            // sent.
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            return Send(request);
        }

        /// <summary>
        /// 以表单方式POST
        /// </summary>
        public HttpProxyReturnString PostForm(string url, string formBody)
        {
            return PostData(url, new Dictionary<string, string>(), formBody);
        }

        public HttpProxyReturnString GetString(string url)
        {
            return Send(CreateRequest(url, "GET"));
        }

        private HttpWebRequest CreateRequest(string url, string method)
        {
#pragma warning disable SYSLIB0014
            var request = (HttpWebRequest)WebRequest.Create(url);
#pragma warning restore SYSLIB0014
            request.Method = method;
            request.Timeout = _timeout;
            request.ReadWriteTimeout = _timeout;
            return request;
        }

        private static HttpProxyReturnString Send(HttpWebRequest request)
        {
            var result = new HttpProxyReturnString();
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    result.ReturnStatusCode = response.StatusCode;
                    result.ReturnData = ReadBody(response);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                using (response)
                {
                    result.ReturnStatusCode = response.StatusCode;
                    result.ExceptionMessage = ex.Message;
                    result.ExceptionData = ReadBody(response);
                }
            }
            return result;
        }

        private static string ReadBody(WebResponse response)
        {
            // The body is decoded as UTF-8 whatever charset the reply declares.
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            // Each request owns and closes its own response; nothing is held between calls.
        }
    }
}
