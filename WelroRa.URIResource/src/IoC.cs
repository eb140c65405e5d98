/*
 * Type-keyed instance registry. BuildUp returns the object registered for exactly that type, and
 * otherwise creates a new one. The dictionary itself is the lock for every read and write.
 */
using System;
using System.Collections.Generic;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 简单的对象容器: 注册的实例, 否则按类型新建
    /// </summary>
    public static class IoC
    {
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        /// <summary>
        /// 是否已注册对象
        /// </summary>
        public static bool IsReady
        {
            get {
                lock (instances)
                {
                    return instances.Count > 0;
                }
            }
        }

        /// <summary>
        /// 为类型 T 注册实例
        /// </summary>
        public static void Register<T>(T instance)
        {
            lock (instances)
            {
                // Registering a type again replaces its instance. The key is T, so
                // Register<Base>(derived) is found only by BuildUp(typeof(Base)).
                instances[typeof(T)] = instance;
            }
        }

        /// <summary>
        /// 构造类型 T 的对象
        /// </summary>
        public static T BuildUp<T>()
        {
            return (T)BuildUp(typeof(T));
        }

        /// <summary>
        /// 构造类型 t 的对象
        /// </summary>
        public static object BuildUp(Type t)
        {
            lock (instances)
            {
                object instance;
                if (instances.TryGetValue(t, out instance)) return instance;
            }
            // Unregistered types are not cached: each call builds a new object through a
            // parameterless constructor, which may be non-public.
            return Activator.CreateInstance(t, true);
        }
    }
}
