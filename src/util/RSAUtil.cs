/*
 * Encrypts UTF-8 text with an RSA public key given as Base64 SubjectPublicKeyInfo, using PKCS#1
 * v1.5 padding, and returns Base64. The padding is random, so the same text encrypts differently
 * each time. A 2048-bit key takes at most 245 bytes of text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace mock.util
{
    public class RSAUtil
    {
        /// <summary>
        /// RSA公钥加密（PKCS#1 v1.5）
        /// </summary>
        /// <param name="publicKey">Base64编码的X.509 SubjectPublicKeyInfo公钥</param>
        /// <param name="text">明文（UTF-8）</param>
        /// <returns>Base64编码的密文</returns>
        public static string Encrypt(string publicKey, string text)
        {
            using (var rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), RSAEncryptionPadding.Pkcs1));
            }
        }
    }
}
