using System;

namespace mock.api.gw.constant
{
    /// <summary>
    /// Shared HTTP header names, schemes and content-type values; the fields are public static and
    /// not readonly, so any code can reassign them.
    /// </summary>
    public class HttpConstant
    {
        public HttpConstant()
        {

        }
        public static String SCHEME_HTTP = "HTTP";
        public static String SCHEME_HTTPS = "HTTPS";


        /// <summary>
        /// rfc 2616 规范里定义的头部域
        /// Accept Header Field，用于告知客户端可以处理的内容类型
        /// </summary>
        public static String HTTP_HEADER_ACCEPT = "Accept";

        /// <summary>
        /// Content-MD5头部域，MD5算法参见rfc 1864，如果消息头中包含此头部域，
        /// REST Client需要将该域的值同请求BODY体的MD5值进行比较，
        /// 如果不匹配REST Client需要根据策略处理或者直接返回错误给用户
        /// </summary>
        public static String HTTP_HEADER_CONTENT_MD5 = "Content-MD5";

        /// <summary>
        /// 用于标识请求或响应携带的BODY体的类型
        /// </summary>
        public static String HTTP_HEADER_CONTENT_TYPE = "Content-Type";

        /// <summary>
        /// 头部VALUE:请求参数网络传输方式
        /// application/x-www-form-urlencoded，key/value对形式
        /// </summary>
        public static String CONTENT_TYPE_FORM = "application/x-www-form-urlencoded; charset=UTF-8";

        /// <summary>
        /// 头部VALUE:流类型
        /// </summary>
        public static String CONTENT_TYPE_STREAM = "application/octet-stream; charset=UTF-8";

        /// <summary>
        /// 头部VALUE:JSON消息类型
        /// </summary>
        public static String CONTENT_TYPE_JSON = "application/json; charset=UTF-8";

        /// <summary>
        /// 头部VALUE:XML消息类型
        /// </summary>
        public static String CONTENT_TYPE_XML = "application/xml; charset=UTF-8";

        /// <summary>
        /// 头部VALUE:纯文本消息类型
        /// </summary>
        public static String CONTENT_TYPE_TEXT = "application/text; charset=UTF-8";

        /// <summary>
        /// 头部VALUE:文件上传消息类型
        /// </summary>
        public static String CONTENT_TYPE_MULTIPART = "multipart/form-data";

        /// <summary>
        /// User-Agent Header Field，用于告知服务端客户端使用的操作系统、浏览器等属性
        /// </summary>
        public static String HTTP_HEADER_USER_AGENT = "User-Agent";

        /// <summary>
        /// 请求或响应产生的日期和时间
        /// </summary>
        public static String HTTP_HEADER_DATE = "Date";

        /// <summary>
        /// 请求的服务器的域名和TCP端口号
        /// </summary>
        public static String HTTP_HEADER_HOST = "Host";

    }
}
