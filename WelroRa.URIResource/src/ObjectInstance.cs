/*
 * Lazy holder. The first read of Instance calls the LoadObject delegate and keeps the result, and
 * later reads return that result even if it is null or LoadObject has since changed. LoadObject
 * must be set before the first read.
 */
namespace WelroRa.URIResource
{
    /// <summary>
    /// 延迟加载的对象: 首次读取 Instance 时调用 LoadObject 并保留结果
    /// </summary>
    public class ObjectInstance<T>
    {
        ObjectInstanceLoadObject<T> loadObject;
        T instance;
        bool loaded;

        /// <summary>
        /// 对象的加载方法
        /// </summary>
        public ObjectInstanceLoadObject<T> LoadObject
        {
            get {
                return this.loadObject;
            }

            set {
                this.loadObject = value;
            }
        }

        /// <summary>
        /// 对象实例
        /// </summary>
        public T Instance
        {
            get {
                if (!this.loaded)
                {
                    // If the loader throws, loaded stays false, and the next read calls the loader
                    // again.
                    this.instance = this.loadObject();
                    this.loaded = true;
                }
                return this.instance;
            }
        }
    }
}
