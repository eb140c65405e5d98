/*
 * Holds the cipher Key and IV, the ticket cookie settings and the default entry, assembly and
 * namespace names. It also defines virtual user-ticket hooks that return empty values unless a
 * subclass overrides them. URI resolves this class through IoC to read the ticket's RS and PS
 * values and the defaults. The configured subclass therefore decides what is read and whether
 * Authenticated is true. Encrypt and Decrypt use Rijndael with a length prefix.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace WelroRa.URIResource
{
    /// <summary>
    /// URI 安全设置扩展之用于处理URI操作的安全认证问题 1.锁定, 2.授权
    /// </summary>
    public class URISecurity
    {
        string key;
        string iv;
        string userTicketCookieName;
        int userTicketCookieTimeout;
        string _default;
        string _defaultNamespace;
        string _defaultAssembly;

        public URISecurity() {
            key = string.Empty;
            iv = string.Empty;
            // Cookie name defaults to GTICKET and the timeout to 0. Default starts as Index.
            userTicketCookieName = "GTICKET";
            userTicketCookieTimeout = 0;
            _default = "Index";
            _defaultNamespace = string.Empty;
            _defaultAssembly = string.Empty;
        }

        /// <summary>
        /// 获取或设置用户授权码
        /// </summary>
        public string UserTicketCookieName {
            get { return userTicketCookieName; }
            set { userTicketCookieName = value; }
        }

        /// <summary>
        /// 获取或设置用户授权码超时
        /// </summary>
        public int UserTicketCookieTimeout {
            get { return userTicketCookieTimeout; }
            set { userTicketCookieTimeout = value; }
        }

        /// <summary>
        /// 获取或设置加密密钥
        /// </summary>
        public string Key {
            get { return key; }
            set { key = value; }
        }

        /// <summary>
        /// 获取或设置加密向量
        /// </summary>
        public string IV {
            get { return iv; }
            set { iv = value; }
        }

        /// <summary>
        /// 默认的非指定URI时调用的URI对象
        /// </summary>
        public string Default {
            get { return this._default; }
            set { this._default = value; }
        }

        /// <summary>
        /// URI对象所在的命名空间
        /// </summary>
        public string DefaultNameSpace {
            get { return this._defaultNamespace; }
            set { this._defaultNamespace = value; }
        }

        /// <summary>
        /// URI对象所在的程序集名
        /// </summary>
        public string DefaultAssembly {
            get { return this._defaultAssembly; }
            set { this._defaultAssembly = value; }
        }


        /// <summary>
        /// 清除Userticket信息
        /// </summary>
        public virtual void cleanUserticket() {
        }

        /// <summary>
        /// 写入Userticket信息, 参数为UD对象
        /// </summary>
        public virtual void writeUserticket(JsonData jdv)
        {
        }

        /// <summary>
        /// 读取Userticket信息，返回字符串
        /// </summary>
        public virtual string getUserticketStringValue()
        {
            return string.Empty;
        }

        /// <summary>
        /// 读取Userticket信息, 返回对象UD
        /// </summary>
        public virtual JsonData getUserticketJsonValue()
        {
            return new JsonData(JsonType.Object);
        }

        /// <summary>
        /// getUserticketKeyValue
        /// </summary>
        public virtual string getUserticketKeyValue(string key)
        {
            // The base version returns empty for every key. Without an override, appcode() skips
            // role-specific types and any method guarded by a non-empty PSAttribute is refused.
            return string.Empty;
        }

        /// <summary>
        /// 是否认证
        /// </summary>
        public bool Authenticated {
            get {
                // True only when the ticket's ID value is non-empty.
                return this.getUserticketKeyValue("ID").Length > 0;
            }
        }

        /// <summary>
        /// 加密 byte[]
        /// </summary>
        public byte[] Encrypt(byte[] buffer) {
            RijndaelManaged provider = new RijndaelManaged();
            // Key and IV are Base64 strings. Their decoded lengths must suit Rijndael, or creating
            // the transform throws.
            ICryptoTransform transform = provider.CreateEncryptor(Convert.FromBase64String(this.Key), Convert.FromBase64String(this.IV));

            byte[] array = new byte[0];
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    // The plaintext is prefixed with its Int32 length so Decrypt can return
                    // exactly the original bytes. Example: 5 bytes become 9, which the default
                    // PKCS7 padding brings to one 16-byte block.
                    writer.Write(buffer.Length);
                    writer.Write(buffer);
                }
                array = ms.ToArray();
            }
            return transform.TransformFinalBlock(array, 0, array.Length);
        }

        /// <summary>
        /// 解密 byte[]
        /// </summary>
        public byte[] Decrypt(byte[] buffer) {
            RijndaelManaged provider = new RijndaelManaged();
            ICryptoTransform transform = provider.CreateDecryptor(Convert.FromBase64String(this.Key), Convert.FromBase64String(this.IV));

            // Reverses Encrypt: decrypts the whole buffer, reads the length prefix and returns
            // that many bytes. Input that Encrypt did not produce with the same Key and IV fails
            // or yields wrong bytes.
            byte[] array = transform.TransformFinalBlock(buffer, 0, buffer.Length);
            using (MemoryStream ms = new MemoryStream(array))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    int _count = reader.ReadInt32();

                    return reader.ReadBytes(_count);
                }
            }
        }
    }
}
