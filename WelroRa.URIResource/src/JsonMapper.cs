/*
 * Parses JSON text into a JsonData tree with Newtonsoft's JsonTextReader. ToObject moves the
 * reader onto the first token, and Read builds one node from the current token, recursing for
 * members and elements. Each Read call returns with the reader on its value's last token, so the
 * caller's next reader.Read lands on the following token. Date parsing is switched off.
 */
using System.IO;
using Newtonsoft.Json;

namespace WelroRa.URIResource
{
    /// <summary>
    /// JSON 文本到 JsonData 文档的读取
    /// </summary>
    public static class JsonMapper
    {
        /// <summary>
        /// 读取 JSON 文本为 JsonData 文档
        /// </summary>
        public static JsonData ToObject(string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                // This keeps date-like strings as String tokens. Otherwise they would arrive as
                // Date tokens, which have no case in Read and would throw.
                reader.DateParseHandling = DateParseHandling.None;
                // On empty text the token stays None, and Read throws JsonReaderException from its
                // default case.
                reader.Read();
                return Read(reader);
            }
        }

        static JsonData Read(JsonTextReader reader)
        {
            JsonData node = new JsonData();
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    node.SetJsonType(JsonType.Object);
                    // The loop stops at EndObject. A repeated name replaces the earlier value in
                    // place, so {"a":1,"a":2} yields a single a of 2.
                    while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
                    {
                        string name = (string)reader.Value;
                        reader.Read();
                        node[name] = Read(reader);
                    }
                    break;

                case JsonToken.StartArray:
                    // Each token that is not EndArray starts one element; the node is cast to
                    // IList to reach Add.
                    node.SetJsonType(JsonType.Array);
                    while (reader.Read() && reader.TokenType != JsonToken.EndArray) ((System.Collections.IList)node).Add(Read(reader));
                    break;

                case JsonToken.Integer:
                    // Integers that fit in int become Int nodes and larger ones become Long: 42
                    // gives Int, and 3000000000 gives Long.
                    long number = System.Convert.ToInt64(reader.Value);
                    if (number >= int.MinValue && number <= int.MaxValue) node.SetInt((int)number);
                    else node.SetLong(number);
                    break;

                case JsonToken.Float:
                    // Every JSON fraction becomes Double, so parsing never produces Float nodes.
                    node.SetDouble(System.Convert.ToDouble(reader.Value));
                    break;

                case JsonToken.String:
                    node.SetString((string)reader.Value);
                    break;

                case JsonToken.Boolean:
                    node.SetBoolean((bool)reader.Value);
                    break;

                case JsonToken.Null:
                    // The node stays None, and ToJson writes it back as null.
                    break;

                default:
                    // Any other token, such as a comment or an undefined value, stops parsing with
                    // an exception.
                    throw new JsonReaderException(string.Format("Unexpected token {0}", reader.TokenType));
            }
            return node;
        }
    }
}
