using System;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 资源类的角色: 用户票据的 "RS" 等于其一时才可访问
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RSAttribute : Attribute
    {
        string rs;

        /// <summary>
        /// 构造角色标注
        /// </summary>
        public RSAttribute(string rs)
        {
            this.rs = rs;
        }

        /// <summary>
        /// 角色码
        /// </summary>
        public string RS
        {
            get {
                return this.rs;
            }
        }
    }
}
