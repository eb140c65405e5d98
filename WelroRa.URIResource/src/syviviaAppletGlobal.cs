using System;

namespace WelroRa.URIResource
{
    /// <summary>
    /// Applet 程序集的全局对象基类, 在 Applet 运行前于其 AppDomain 中加载
    /// </summary>
    public class syviviaAppletGlobal : MarshalByRefObject
    {
        /// <summary>
        /// 构造全局对象
        /// </summary>
        public syviviaAppletGlobal()
        {
            this.Root = string.Empty;
        }

        /// <summary>
        /// Applet 程序集所在的目录
        /// </summary>
        public string Root { get; set; }

        /// <summary>
        /// Applet 运行前的加载
        /// </summary>
        public virtual void Load()
        {
        }
    }
}
