/*
 * Process-wide object cache keyed by string. Get returns the object stored under a key, and the
 * first time it calls the builder to make and store one. One lock covers lookup, build and insert,
 * so two first calls for the same key never both build.
 */
using System.Collections.Generic;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 进程内的对象缓存字典
    /// </summary>
    public static class Dictionary
    {
        static readonly object itemsLock = new object();
        static readonly Dictionary<string, object> items = new Dictionary<string, object>();

        /// <summary>
        /// 读取 key 下的对象, 没有时用 builder 构造并保存
        /// </summary>
        public static T Get<T>(string key, DictionaryItemBuilder builder)
        {
            lock (itemsLock)
            {
                object item;
                if (!items.TryGetValue(key, out item))
                {
                    // If the builder throws, nothing is stored, and a later call tries again.
                    item = builder();
                    items.Add(key, item);
                }
                // The cast throws InvalidCastException when the key was first filled with an
                // object of another type.
                return (T)item;
            }
        }
    }
}
