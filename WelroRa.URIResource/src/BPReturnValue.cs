/*
 * Turns a reply string into a success flag plus either content or error text. Text starting with
 * "-ERR" fails and its remainder becomes Error; text starting with "+OK" succeeds and its
 * remainder becomes Content. Any other text, such as a page or a redirect, succeeds with the whole
 * string as Content. The constructor is private, so Parse is the only way to get an instance.
 */
namespace WelroRa.URIResource
{
    /// <summary>
    /// 响应消息的解析: "+OK text" 与 "-ERR text"
    /// </summary>
    public class BPReturnValue
    {
        bool success;
        string content;
        string error;

        BPReturnValue(bool success, string content, string error)
        {
            this.success = success;
            this.content = content;
            this.error = error;
        }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success
        {
            get {
                return this.success;
            }
        }

        /// <summary>
        /// 成功时的内容
        /// </summary>
        public string Content
        {
            get {
                return this.content;
            }
        }

        /// <summary>
        /// 失败时的错误信息
        /// </summary>
        public string Error
        {
            get {
                return this.error;
            }
        }

        /// <summary>
        /// 解析响应消息; 其它文本 (Html, Aspx, Redirect) 整体作为内容
        /// </summary>
        public static BPReturnValue Parse(string text)
        {
            if (text.StartsWith("-ERR")) return new BPReturnValue(false, string.Empty, After(text, "-ERR"));
            if (text.StartsWith("+OK")) return new BPReturnValue(true, After(text, "+OK"), string.Empty);
            return new BPReturnValue(true, text, string.Empty);
        }

        static string After(string text, string head)
        {
            // Drops the marker and then at most one space: "+OK done" gives "done", "+OKdone"
            // gives "done", and "-ERR  bad" gives " bad".
            string rest = text.Substring(head.Length);
            return rest.StartsWith(" ") ? rest.Substring(1) : rest;
        }
    }
}
