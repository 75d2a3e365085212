/*
 * Two static hashing helpers that read text as UTF-8. One returns the raw 16-byte MD5 digest. The
 * other returns the HMAC-SHA256 of the text, keyed by the secret, as Base64 (44 characters for 32
 * bytes).
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace mock.util
{
    public class CommonUtil
    {
        /// <summary>
        /// 16字节的MD5（UTF-8）
        /// </summary>
        public static byte[] GetMd5To16Bytes(string text)
        {
            return MD5.HashData(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// HMAC-SHA256签名后Base64编码（UTF-8）
        /// </summary>
        public static string EncryptSha256AndBase64(string text, string secret)
        {
            return Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(text)));
        }
    }
}
