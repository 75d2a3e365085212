using System;

namespace mock.api.gw.constant
{
    /// <summary>
    /// Header names and protocol values for the gateway signing scheme. The fields are mutable
    /// statics, and changing a name changes what the server receives.
    /// </summary>
    public class SdkConstant
    {
        public SdkConstant()
        {
        }
        /// <summary>
        /// SDK 头部参数：SDK系统表示
        /// </summary>
        public static String SDK_AGENT = "ShieldJavaSDK";

        /// <summary>
        /// SDK 头部参数：SDK版本标识
        /// </summary>
        public static String SDK_VERSION = "S-SDK-Version";

        /// <summary>
        /// 协议 头部参数：协议版本标识
        /// </summary>
        public static String AUTH_VERSION = "S-Auth-Version";

        /// <summary>
        /// 协议 头部参数：协议nonce字段名
        /// </summary>
        public static String AUTH_NONCE = "S-Auth-Nonce";

        /// <summary>
        /// 协议 头部参数：协议时间戳字段名
        /// </summary>
        public static String AUTH_TIMESTAMP = "S-Auth-Timestamp";

        /// <summary>
        /// 协议 头部参数：协议appid字段名
        /// </summary>
        public static String AUTH_APPID = "S-Auth-AppId";

        /// <summary>
        /// 协议 头部参数：协议全局唯一字符串字段名
        /// </summary>
        public static String AUTH_GROUPID = "S-Auth-GroupId";

        /// <summary>
        /// 鉴权协议头部参数：约定的随机串字段名
        /// </summary>
        public static String AUTH_RANDOMKEY = "S-Auth-RandomKey";

        /// <summary>
        /// 鉴权协议头部参数：签名字段名
        /// </summary>
        public static String AUTH_SIGNATURE = "S-Auth-Signature";

        /// <summary>
        /// 鉴权协议头部参数：请求参数的MD5值
        /// </summary>
        public static String CONTENT_MD5 = "S-Content-MD5";

        public static String AUTH_STAGE = "S-Auth-Stage";

        /// <summary>
        /// 协议版本信息默认字段值
        /// </summary>
        public static string AUTH_VERSION_DEFAULT_VALUE = "1";

        /// <summary>
        /// 不加密情况下签名串中authType的值
        /// </summary>
        public static int AUTH_TYPE_DEFAULT = 0;

        /// <summary>
        /// 加密情况下签名串中的authType的值
        /// </summary>
        public static int AUTH_TYPE_ENCRYPT = 1;

        /// <summary>
        /// 签名结果中使用BASE64编码的标识
        /// </summary>
        public static string MIME_ENC_BINARY = "binary";

    }
}
