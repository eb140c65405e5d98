/*
 * Builds a multipart/form-data request body in memory. Each SetFieldValue call appends one part
 * framed by this instance's random boundary, and MergeContent returns those parts followed by the
 * closing delimiter. The ContentType header and the body must come from the same instance, because
 * each instance has its own boundary. MergeContent leaves the buffer as it is, so it can be called
 * again after more fields are added.
 */
using System;
using System.IO;
using System.Text;

namespace WelroRa.URIResource
{
    /// <summary>
    /// multipart/form-data 请求体的构造
    /// </summary>
    public class WebClientFile
    {
        string boundary;
        MemoryStream body;

        /// <summary>
        /// 构造空的请求体
        /// </summary>
        public WebClientFile()
        {
            // Format "N" gives 32 hex digits without hyphens, so the boundary is "----" followed
            // by those digits. Every delimiter line adds two more leading dashes.
            this.boundary = "----" + Guid.NewGuid().ToString("N");
            this.body = new MemoryStream();
        }

        /// <summary>
        /// 请求的 Content-Type
        /// </summary>
        public string ContentType
        {
            get {
                return "multipart/form-data; boundary=" + this.boundary;
            }
        }

        /// <summary>
        /// 加入表单字段
        /// </summary>
        public void SetFieldValue(string name, string value)
        {
            // A text part is the delimiter, the header, a blank line, the UTF-8 value and CRLF.
            Write(string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", this.boundary, name, value));
        }

        /// <summary>
        /// 加入文件字段
        /// </summary>
        public void SetFieldValue(string name, string fileName, string contentType, byte[] content)
        {
            Write(string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n", this.boundary, name, fileName, contentType));
            // The file bytes go in unchanged, and the trailing CRLF ends the part before the next
            // delimiter.
            this.body.Write(content, 0, content.Length);
            Write("\r\n");
        }

        /// <summary>
        /// 合并为请求体的字节
        /// </summary>
        public byte[] MergeContent()
        {
            byte[] head = this.body.ToArray();
            // The closing delimiter "--boundary--" marks the end of the body.
            byte[] tail = Encoding.UTF8.GetBytes(string.Format("--{0}--\r\n", this.boundary));
            byte[] all = new byte[head.Length + tail.Length];
            Buffer.BlockCopy(head, 0, all, 0, head.Length);
            Buffer.BlockCopy(tail, 0, all, head.Length, tail.Length);
            return all;
        }

        void Write(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            this.body.Write(bytes, 0, bytes.Length);
        }
    }
}
