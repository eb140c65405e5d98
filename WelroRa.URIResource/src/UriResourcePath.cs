using System;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 资源路径: 类型名之后的路径段
    /// </summary>
    [Serializable]
    public class UriResourcePath
    {
        /// <summary>
        /// 路径段
        /// </summary>
        public string[] pathData;

        /// <summary>
        /// 构造空路径
        /// </summary>
        public UriResourcePath()
        {
            this.pathData = new string[0];
        }

        /// <summary>
        /// 设置路径段
        /// </summary>
        public void Assign(string[] paths)
        {
            this.pathData = paths;
        }

        /// <summary>
        /// 路径段个数
        /// </summary>
        public int Count
        {
            get {
                return this.pathData.Length;
            }
        }

        /// <summary>
        /// 第 index 个路径段
        /// </summary>
        public string this[int index]
        {
            get {
                return this.pathData[index];
            }
        }

        /// <summary>
        /// 动作名: 第一个不是 Guid 的路径段
        /// </summary>
        public string Actionstring
        {
            get {
                Guid guid;
                foreach (string item in this.pathData)
                {
                    if (!Guid.TryParse(item, out guid)) return item;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// 对象标识: 第一个是 Guid 的路径段
        /// </summary>
        public string Guidstring
        {
            get {
                Guid guid;
                foreach (string item in this.pathData)
                {
                    if (Guid.TryParse(item, out guid)) return item;
                }
                return string.Empty;
            }
        }
    }
}
