using System.Net;

namespace mock.util.httpUtils
{
    /// <summary>
    /// Reply of HttpProxy: ReturnData holds the body of a success reply; an error reply fills
    /// ExceptionMessage and ExceptionData (its body) instead.
    /// </summary>
    public class HttpProxyReturnString
    {
        public HttpStatusCode ReturnStatusCode { get; set; }
        public string ReturnData { get; set; }
        public string ExceptionMessage { get; set; }
        public string ExceptionData { get; set; }
    }
}
