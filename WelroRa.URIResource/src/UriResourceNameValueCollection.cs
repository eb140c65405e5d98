/*
 * A NameValueCollection with one extra test: whether a name is present, whatever its value.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 表单与查询字符串的名值集合
    /// </summary>
    [Serializable]
    public class UriResourceNameValueCollection : NameValueCollection
    {
        /// <summary>
        /// 构造空集合
        /// </summary>
        public UriResourceNameValueCollection()
        {
        }

        /// <summary>
        /// 跨 AppDomain 传递时的反序列化构造函数
        /// </summary>
        protected UriResourceNameValueCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// 是否包含指定的名称
        /// </summary>
        public bool ContainsKey(string key)
        {
            // BaseGet returns null only when the name is absent, so a name added with a null value
            // still counts as present, which a null check on the indexer would miss.
            return this.BaseGet(key) != null;
        }
    }
}
