/*
 * Serializable pair of a file name and its bytes. The constructor starts them as an empty name and
 * a zero-length array, so a new object reads as an empty file. The setters store whatever
 * reference they receive, null included.
 */
using System;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 请求或响应的文件对象
    /// </summary>
    [Serializable]
    public class UriResourceFile
    {
        string fileName;
        byte[] fileContent;

        /// <summary>
        /// 构造空文件对象
        /// </summary>
        public UriResourceFile()
        {
            this.fileName = string.Empty;
            this.fileContent = new byte[0];
        }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get {
                return this.fileName;
            }

            set {
                this.fileName = value;
            }
        }

        /// <summary>
        /// 文件的二进制内容
        /// </summary>
        public byte[] FileContent
        {
            get {
                return this.fileContent;
            }

            set {
                this.fileContent = value;
            }
        }
    }
}
