// Stand-in: a small HTTP site on 127.0.0.1 for the remote site that URI.rpc ("rpc/", "agent/",
// "http://" locations) and UD's direct call reach. It answers from what it received: "+OK" and a
// JSON object of the method, path, query and form; a "text/multistream" reply that sends the
// uploaded "_syvivia_File" back; headers only for HEAD.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace RpcPoint
{
    /// <summary>
    /// 代替远程站点的 HTTP 服务
    /// </summary>
    public static class RpcPoint
    {
        /// <summary>
        /// 启动: RpcPoint.exe 端口
        /// </summary>
        public static void Main(string[] args)
        {
            Start(string.Format("http://127.0.0.1:{0}/", args[0]));
            Console.WriteLine("RpcPoint listening on 127.0.0.1:{0}", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// 在 prefix 上开始应答, 直到 listener 停止
        /// </summary>
        public static HttpListener Start(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Thread thread = new Thread(() => {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext());
                    }
                    catch (HttpListenerException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }

            NameValueCollection form = new NameValueCollection();
            byte[] file = null;
            string contentType = request.ContentType ?? string.Empty;
            if (contentType.StartsWith("multipart/form-data")) file = ReadMultipart(body, contentType.Substring(contentType.IndexOf("boundary=") + 9), form);
            else if (body.Length > 0) form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));

            JObject received = new JObject();
            received["method"] = request.HttpMethod;
            received["path"] = request.Url.AbsolutePath;
            received["query"] = ToJson(request.QueryString);
            received["form"] = ToJson(form);
            byte[] message = Encoding.UTF8.GetBytes("+OK " + received.ToString(Newtonsoft.Json.Formatting.None));

            byte[] reply = message;
            if (file != null)
            {
                using (MemoryStream ms = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write(Encoding.ASCII.GetBytes("text/multistream"));
                    writer.Write(message.Length);
                    writer.Write(message);
                    writer.Write(file.Length);
                    writer.Write(file);
                    writer.Flush();
                    reply = ms.ToArray();
                }
            }

            HttpListenerResponse response = context.Response;
            response.ContentType = file != null ? "text/multistream" : "text/plain; charset=utf-8";
            if (request.HttpMethod != "HEAD") response.OutputStream.Write(reply, 0, reply.Length);
            response.Close();
        }

        static JObject ToJson(NameValueCollection values)
        {
            JObject json = new JObject();
            foreach (string key in values.AllKeys) json[key ?? string.Empty] = values[key];
            return json;
        }

        /// <summary>
        /// 读取 multipart/form-data: 字段放入 form, 返回 "_syvivia_File" 文件的内容
        /// </summary>
        static byte[] ReadMultipart(byte[] body, string boundary, NameValueCollection form)
        {
            byte[] file = null;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary.Trim('"'));
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                int partStart = start + delimiter.Length + 2;
                int next = IndexOf(body, delimiter, partStart);
                if (next < 0) break;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), partStart);
                string headers = Encoding.UTF8.GetString(body, partStart, headerEnd - partStart);
                byte[] content = new byte[next - 2 - (headerEnd + 4)];
                Buffer.BlockCopy(body, headerEnd + 4, content, 0, content.Length);

                int nameAt = headers.IndexOf("name=\"") + 6;
                string name = headers.Substring(nameAt, headers.IndexOf('"', nameAt) - nameAt);
                if (name == "_syvivia_File") file = content;
                else form.Add(name, Encoding.UTF8.GetString(content));
                start = next;
            }
            return file;
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
