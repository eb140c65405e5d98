using System;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 动作方法的执行许可: 用户票据的 "PS" 包含其一时才可执行
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class PSAttribute : Attribute
    {
        string ps;

        /// <summary>
        /// 构造执行许可标注
        /// </summary>
        public PSAttribute(string ps)
        {
            this.ps = ps;
        }

        /// <summary>
        /// 许可码
        /// </summary>
        public string PS
        {
            get {
                return this.ps;
            }
        }
    }
}
