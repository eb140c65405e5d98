using System;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 资源类的视图页: Get 请求的动作名为 Name (无动作时为 "default") 时返回 Page
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ViewAttribute : Attribute
    {
        string name;
        string page;

        /// <summary>
        /// 构造视图页标注
        /// </summary>
        public ViewAttribute(string name, string page)
        {
            this.name = name;
            this.page = page;
        }

        /// <summary>
        /// 视图名
        /// </summary>
        public string Name
        {
            get {
                return this.name;
            }
        }

        /// <summary>
        /// 视图页
        /// </summary>
        public string Page
        {
            get {
                return this.page;
            }
        }
    }
}
