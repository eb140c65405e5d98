/*
 * Per-process ticket. A random ID and a random 32-byte key are made once, when the type is first
 * used, and Signature is the Base64 HMAC-SHA256 of the ID under that key. Verify recomputes the
 * signature for the given ID and compares the two strings. Only signatures made with this
 * process's key pass, so tickets stop verifying after a restart.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 本进程 C# 调用的票据: ID 与其 HMAC-SHA256 签名, 证明请求不是来自 Web 客户端填写的表单
    /// </summary>
    public class UDTicket
    {
        static readonly string processId = Guid.NewGuid().ToString();
        static readonly byte[] processKey = NewKey();

        /// <summary>
        /// 票据标识
        /// </summary>
        public string ID
        {
            get {
                return processId;
            }
        }

        /// <summary>
        /// 票据签名
        /// </summary>
        public string Signature
        {
            get {
                return Sign(processId);
            }
        }

        /// <summary>
        /// 验证标识与签名
        /// </summary>
        public bool Verify(string id, string signature)
        {
            // Null or empty input fails before any hashing.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(signature)) return false;
            return Sign(id) == signature;
        }

        static string Sign(string id)
        {
            // A new HMAC object is made per call and disposed at once; only the static key is
            // shared.
            using (HMACSHA256 hmac = new HMACSHA256(processKey))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(id)));
            }
        }

        static byte[] NewKey()
        {
            byte[] key = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(key);
            }
            return key;
        }
    }
}
