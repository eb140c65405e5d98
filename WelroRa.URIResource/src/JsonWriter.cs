using System.IO;

namespace WelroRa.URIResource
{
    /// <summary>
    /// JSON 文本写入器, 由 Newtonsoft.Json 完成写入
    /// </summary>
    public class JsonWriter : Newtonsoft.Json.JsonTextWriter
    {
        /// <summary>
        /// 构造写入 textWriter 的写入器
        /// </summary>
        public JsonWriter(TextWriter textWriter) : base(textWriter)
        {
        }
    }
}
