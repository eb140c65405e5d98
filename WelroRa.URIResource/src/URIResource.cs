/*
 * Base class for the resources URI dispatches to. URI.Execute copies the request into its
 * properties and copies ContentType, Content and ResponseFile back out after dispatch. Subclasses
 * override Get, Post, Put or Delete, or add action methods, and call the output helpers. Each
 * helper sets ContentType and fills Content or ResponseFile. The response starts as text/message
 * "+OK". Each base verb method answers with -ERR naming the concrete type. RequestDocument is
 * produced by a loader that parses a JSON form field.
 */
using System;
using System.IO;
using System.Web;
namespace WelroRa.URIResource
{
    /// <summary>
    /// URIResource 响应对象
    /// </summary>
    public class URIResource : IUriResource
    {
        string location;
        string httpMethod;
        string authenticationString;
        UriResourcePath pathData;
        UriResourceNameValueCollection formData;
        UriResourceNameValueCollection queryData;
        UriResourceFile requestFile;
        string contentType;
        string content;
        UriResourceFile responseFile;

        /// <summary>
        /// 母类 URIResource . 构造函数
        /// </summary>
        public URIResource()
        {
            this.location = string.Empty;
            // Starts as Get, whereas URI starts empty. URI.Execute overwrites it before dispatch.
            this.httpMethod = "Get";
            this.authenticationString = string.Empty;
            this.pathData = new UriResourcePath();
            this.formData = new UriResourceNameValueCollection();
            this.queryData = new UriResourceNameValueCollection();
            this.requestFile = new UriResourceFile();
            // The lambda reads Form only when it runs, so it sees the Form that Execute assigns
            // later, not the empty one created here. With no document field it returns
            // JsonData.Empty.
            this._document.LoadObject = () => {
                if (Form.ContainsKey("_syvivia_document")) return JsonMapper.ToObject(Form["_syvivia_document"]);
                else return JsonData.Empty;
            };
            // "+OK" text/message is the response unless an output helper or verb method changes
            // it.
            this.contentType = "text/message";
            this.content = "+OK";
            this.responseFile = new UriResourceFile();
        }

        /// <summary>
        /// Userticket操作实体
        /// </summary>
        /// <returns>ud+json</returns>
        public virtual JsonData getUserticket()
        {
            // Both ticket methods delegate to the URISecurity that IoC supplies. The base
            // URISecurity returns an empty JSON object and ignores writes.
            return IoC.BuildUp<URISecurity>().getUserticketJsonValue();
        }

        /// <summary>
        /// Userticket操作实体
        /// </summary>
        public virtual void setUserticket(JsonData jdv)
        {
            IoC.BuildUp<URISecurity>().writeUserticket(jdv);
        }



        /// <summary>
        /// 通用的UriResource 类 输出方法
        /// </summary>
        public void Msg(string msg)
        {

            ContentType = "text/message";
            // Success messages start with "+OK " and failures with "-ERR ". URI.rpc() recognizes
            // these four-byte prefixes in forwarded replies.
            Content = string.Format("+OK {0}", msg);
        }

        /// <summary>
        /// 通用的UriResource 类 输出方法
        /// </summary>
        public void Err(string err)
        {

            ContentType = "text/message";
            Content = string.Format("-ERR {0}", err);
        }

        /// <summary>
        /// 通用的UriResource 类 输出方法
        /// </summary>
        public void Msg(JsonData doc)
        {
            Msg(doc.ToJson());
        }

        /// <summary>
        /// 通用的UriResource 类 输出方法
        /// </summary>
        public void Err(JsonData doc)
        {
            Err(doc.ToJson());
        }

        /// <summary>
        /// json文档序列化
        /// </summary>
        public void Err(int error, string msg)
        {
            // Example: Err(404, "missing") gives -ERR followed by the JSON of an object with
            // status 404 and message "missing".
            JsonData vdoc = new JsonData(JsonType.Object);
            vdoc["status"] = error;
            vdoc["message"] = msg;
            Err(vdoc.ToJson());
        }

        /// <summary>
        /// 通用的UriResource 类 HTML输出方法
        /// </summary>
        public void Html(string content)
        {

            ContentType = "text/html";
            Content = content;
        }

        /// <summary>
        /// 通用的UriResource 类 File输出方法
        /// </summary>
        /// <param name="absoluteFileName">绝对文件名</param>
        public void File(string absoluteFileName)
        {
            ContentType = "application/octect-stream";
            // The name is the part after the last / or \. With neither present, LastIndexOfAny
            // returns -1 and the whole string is kept. Example: /srv/out/a.pdf gives a.pdf.
            ResponseFile.FileName = absoluteFileName.Substring(absoluteFileName.LastIndexOfAny(new char[] { '/', '\\' }) + 1);

            using (FileStream fi = new FileStream(absoluteFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (BinaryReader binaryReader = new BinaryReader(fi))
                {
                    // The whole file is read into memory in one call. FileShare.Read lets other
                    // readers open the file meanwhile.
                    ResponseFile.FileContent = binaryReader.ReadBytes((int)fi.Length);
                }
            }
        }

        /// <summary>
        /// 通用的UriResource 类 File输出方法
        /// </summary>
        /// <param name="fileName">输出的虚拟文件名</param>
        /// <param name="fileContent">文件的二进制内容数据</param>
        public void File(string fileName, byte[] fileContent)
        {
            ContentType = "application/octect-stream";
            ResponseFile.FileName = fileName;
            ResponseFile.FileContent = fileContent;
        }

        /// <summary>
        /// 通用的UriResource 类 Aspx输出方法
        /// </summary>
        /// <param name="relativeAspxUrl">相对Aspx的 URL</param>
        public void Aspx(string relativeAspxUrl)
        {
            // Content holds a page path rather than markup. URI.Execute uses the same form for
            // ViewAttribute pages.
            ContentType = "text/html-aspx";
            Content = relativeAspxUrl;
        }

        /// <summary>
        /// 通用的UriResource 类 Redirect输出方法
        /// </summary>
        /// <param name="redirectedUrl">相对Aspx的 URL</param>
        public void Redirect(string redirectedUrl)
        {
            // Content holds the target URL, marked by the text/html-url type so it is not taken as
            // markup.
            ContentType = "text/html-url";
            Content = redirectedUrl;
        }        

        /// <summary>
        /// 通用的UriResource 类 Image输出方法
        /// </summary>
        /// <param name="buffer">ImageStream</param>
        public void Image(byte[] buffer)
        {
            // Image and Binary set only the bytes; ResponseFile.FileName keeps its current value.
            ContentType = "application/image";
            ResponseFile.FileContent = buffer;
        }

        /// <summary>
        /// 通用的UriResource 类 Binary输出方法
        /// </summary>
        /// <param name="contentType">ContentType</param>
        /// <param name="buffer">StreamBuffer</param>
        public void Binary(string contentType, byte[] buffer) {
            ContentType = contentType;
            ResponseFile.FileContent = buffer;
        }        

        /// <summary>
        /// URI 完整字符串
        /// </summary>
        public string Location
        {
            get {
                return this.location;
            }
            set {
                this.location = value;
            }
        }

        /// <summary>
        /// 操作行为( Get | Post | Put | Delete )
        /// </summary>
        public string HttpMethod
        {
            get {
                return this.httpMethod;
            }

            set {
                this.httpMethod = value;
            }
        }

        /// <summary>
        /// 认证或授权字符串
        /// </summary>
        public string AuthenticationString
        {
            get {
                return this.authenticationString;
            }

            set {
                this.authenticationString = value;
            }
        }

        /// <summary>
        /// 资源路径
        /// </summary>
        public UriResourcePath Path
        {
            get {
                return this.pathData;
            }

            set {
                this.pathData = value;
            }
        }

        /// <summary>
        /// URL 请求的 Post 窗体数据的集合
        /// </summary>
        public UriResourceNameValueCollection Form
        {
            get {
                return this.formData;
            }

            set {
                this.formData = value;
            }
        }

        /// <summary>
        /// URL 请求的 Get 请求字符串的集合
        /// </summary>
        public UriResourceNameValueCollection Query
        {
            get {
                return this.queryData;
            }

            set {
                this.queryData = value;
            }
        }

        /// <summary>
        /// 上传文件对象
        /// </summary>
        public UriResourceFile RequestFile
        {
            get {
                return this.requestFile;
            }

            set {
                this.requestFile = value;
            }
        }

        /// <summary>
        /// 请求文档对象
        /// </summary>
        public JsonData RequestDocument {
            get {
                return this._document.Instance;
            }
        }
        /// <summary>
        /// Wraps the loader assigned in the constructor. RequestDocument returns its Instance.
        /// </summary>
        ObjectInstance<JsonData> _document = new ObjectInstance<JsonData>();


        /// <summary>
        /// HttpContext.Current.Response.ContentType
        /// </summary>
        public string ContentType
        {
            get {
                return this.contentType;
            }

            set {
                this.contentType = value;
            }
        }

        /// <summary>
        /// HttpContext.Current.Response.Write(UriResource.Content)
        /// </summary>
        public string Content
        {
            get {
                return this.content;
            }

            set {
                this.content = value;
            }
        }

        /// <summary>
        /// 响应文件对象
        /// </summary>
        public UriResourceFile ResponseFile
        {
            get {
                return this.responseFile;
            }

            set {
                this.responseFile = value;
            }
        }

        /// <summary>
        /// Get          
        /// </summary>
        public virtual void Get() {
            // URI.Execute reaches these base handlers when no view or action method matched. The
            // -ERR message carries the concrete type's full name.
            Err(string.Format("{0} 's method Get() is not implemented.", GetType().FullName));
        }

        /// <summary>
        /// Post
        /// </summary>
        public virtual void Post() {
            Err(string.Format("{0} 's method Post() is not implemented.", GetType().FullName));
        }

        /// <summary>
        /// Put
        /// </summary>
        public virtual void Put() {
            Err(string.Format("{0} 's method Put() is not implemented.", GetType().FullName));
        }

        /// <summary>
        /// Delete
        /// </summary>
        public virtual void Delete() {
            Err(string.Format("{0} 's method Delete() is not implemented.", GetType().FullName));
        }

        #region 新扩展
        /// <summary>
        /// 构建一个UD对象
        /// </summary>
        public UD UD()
        {
            // Each UD overload just forwards its argument to the matching UD constructor.
            return new UD();
        }

        /// <summary>
        /// 使用 Json 字符串 构建一个UD对象
        /// </summary>
        public UD UD(string jsonstring)
        {
            return new UD(jsonstring);
        }

        /// <summary>
        /// 使用 JsonData 构建一个UD对象
        /// </summary>        
        public UD UD(JsonData jsondocument)
        {
            return new UD(jsondocument);
        }

        /// <summary>
        /// 使用 Json 二进制内存映象 构建一个UD对象
        /// </summary>
        public UD UD(byte[] bytes)
        {
            return new UD(bytes);
        }

        #endregion
    }
}
