/*
 * Models one URI resource as a single object that carries both the incoming request and the
 * outgoing reply. The request side holds the location, HTTP method, access token, path data, form
 * and query collections, and uploaded files. The reply side holds ContentType together with either
 * Content or ResponseFile. Each reply helper sets ContentType and fills one of those two, so the
 * last helper called decides the reply. Get, Post, Put and Delete throw unless a subclass
 * overrides them, and those overrides are expected to fill the reply through the helpers.
 */
using System;
using System.IO;
using System.Web;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 资源据路径基类
    /// </summary>
    public class URIResourceBase : IUriResource
    {
        /// <summary>
        /// Gives every member a non-null value, so handlers can read Form, Query or Path, or write
        /// into ResponseFile, without null checks.
        /// </summary>
        public URIResourceBase()
        {
            location = string.Empty;
            httpMethod = "Get";
            authenticationString = string.Empty;
            pathData = new UriResourcePath();
            formData = new UriResourceNameValueCollection();
            queryData = new UriResourceNameValueCollection();
            // An empty array rather than null means a request with no attachments can be iterated
            // directly.
            requestFile = new UriResourceFile[0];
            contentType = "text/message";
            // The default reply is a plain "+OK" message, so a handler that sets no reply still
            // answers with success.
            content = "+OK";
            // File, Image and Binary assign properties on this instance instead of creating one,
            // so it must exist before any of them is called.
            responseFile = new UriResourceFile();
        }
        #region implementation of IUriResource

        /// <summary>
        /// Backing fields for the IUriResource properties; the setters accept any value, including
        /// null.
        /// </summary>
        private string location;
        private string httpMethod;
        private string authenticationString;
        private UriResourcePath pathData;
        private UriResourceNameValueCollection formData;
        private UriResourceNameValueCollection queryData;
        private UriResourceFile[] requestFile;
        private string contentType;
        private string content;
        private UriResourceFile responseFile;
        /// <summary>
        /// 资源位置（Url）
        /// </summary>
        public string Location
        {
            get { return this.location; }
            set { this.location = value; }
        }
        /// <summary>
        /// 资源访问方法(默认Get方法)
        /// </summary>
        public string HttpMethod
        {
            get { return this.httpMethod; }
            set { this.httpMethod = value; }
        }
        /// <summary>
        /// 身份认证信息(AccessToken)
        /// </summary>
        public string AuthenticationString
        {
            get { return this.authenticationString; }
            set { this.authenticationString = value; }
        }
        /// <summary>
        /// 资源路径数据
        /// </summary>
        public UriResourcePath Path
        {
            get { return this.pathData; }
            set { this.pathData = value; }
        }
        /// <summary>
        /// Html 窗体数据
        /// </summary>
        public UriResourceNameValueCollection Form
        {
            get { return this.formData; }
            set { this.formData = value; }
        }
        /// <summary>
        /// Html Query 查询字符数据
        /// </summary>
        public UriResourceNameValueCollection Query
        {
            get { return this.queryData; }
            set { this.queryData = value; }
        }
        /// <summary>
        /// 请求附件数据集（可以包含多个文件）
        /// </summary>
        public UriResourceFile[] RequestFile
        {
            get { return this.requestFile; }
            set { this.requestFile = value; }
        }
        /// <summary>
        /// internet-message格式类型（如:application/json;charset=utf-8）
        /// </summary>
        public string ContentType
        {
            get { return this.contentType; }
            set { this.contentType = value; }
        }
        /// <summary>
        /// 资源内容（类型只能是Deflate压缩字符串(“encoding=deflate,base64” Utf8编码是默认)）
        /// </summary>
        public string Content
        {
            // The meaning depends on ContentType: a message or HTML body for "text/message" and
            // "text/html", but a URL for "text/html-aspx" and "text/html-url".
            get { return this.content; }
            set { this.content = value; }
        }
        /// <summary>
        /// 回复附件数据
        /// </summary>
        public UriResourceFile ResponseFile
        {
            get { return this.responseFile; }
            set { this.responseFile = value; }
        }
        #region 基于资源数据类型的响应内容操作

        #region 纯文本
        /// <summary>
        /// 消息回复纯文本内容
        /// </summary>
        /// <param name="msg">回复的消息</param>
        public void Msg(string msg)
        {
            // For example, Msg("saved") gives "+OK saved"; an empty msg still leaves a trailing
            // space after "+OK".
            this.ContentType = "text/message";
            this.Content = string.Format("+OK {0}", msg);
        }
        /// <summary>
        /// 异常处理纯文本内容
        /// </summary>
        /// <param name="err">回复的异常消息</param>
        public void Err(string err)
        {
            this.ContentType = "text/message";
            // Uses the same text/message type as Msg; only the "-ERR" prefix tells a failure apart
            // from "+OK".
            this.Content = string.Format("-ERR {0}", err);
        }
        #endregion

        /// <summary>
        /// 回复html内容
        /// </summary>
        /// <param name="content"></param>
        public void Html(string content)
        {
            this.ContentType = "text/html";
            this.Content = content;
        }
        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="relativeFileName"></param>
        public void File(string relativeFileName)
        {
            this.ContentType = "application/octect-stream";
            // Keeps the text after the last '/', so "~/docs/a.pdf" becomes "a.pdf"; with no '/',
            // LastIndexOf returns -1 and the whole string is kept.
            this.ResponseFile.FileName = relativeFileName.Substring(relativeFileName.LastIndexOf("/") + 1);
            // MapPath needs HttpContext.Current, so this overload only works inside an ASP.NET
            // request. FileShare.Read lets other readers open the same file at the same time.
            using (FileStream file = new FileStream(System.Web.HttpContext.Current.Server.MapPath(relativeFileName), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (BinaryReader br = new BinaryReader(file))
                {
                    // Loads the whole file into memory in one read, and the int cast limits it to
                    // files under 2 GB. Content is not changed and keeps its previous value.
                    this.ResponseFile.FileContent = br.ReadBytes((int)file.Length);
                }
            }
        }
        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="fileName">文件名称</param>
        /// <param name="fileContent">文件内容</param>
        public void File(string fileName, byte[] fileContent)
        {
            this.ContentType = "application/octect-stream";
            this.ResponseFile.FileName = fileName;
            this.ResponseFile.FileContent = fileContent;
        }
        /// <summary>
        /// 通过Server.Transfer和Server.Execute去执行Aspx页面并返回生成的Html内容
        /// </summary>
        /// <param name="relativeAspxUrl">Aspx相对URL</param>
        public void Aspx(string relativeAspxUrl)
        {
            // Only records the page URL under a marker content type; nothing is executed here.
            this.ContentType = "text/html-aspx";
            this.Content = relativeAspxUrl;
        }
        /// <summary>
        /// HttpWebRequest.AllowAutoRedirect = True（自动重定向URL）
        /// </summary>
        /// <param name="redirectedUrl"></param>
        public void Redirect(string redirectedUrl)
        {
            this.ContentType = "text/html-url";
            this.Content = redirectedUrl;
        }
        /// <summary>
        /// 图像内容回复（如.jepg,.png,.gif等）
        /// </summary>
        /// <param name="buffer"></param>
        public void Image(byte[] buffer)
        {
            // Only FileContent is set, so ResponseFile.FileName keeps whatever an earlier call
            // left in it.
            this.ContentType = "application/image";
            this.ResponseFile.FileContent = buffer;
        }
        /// <summary>
        /// 二进制内容回复（自定义）
        /// </summary>
        /// <param name="buffer"></param>
        public void Binary(string contentType, byte[] buffer)
        {
            this.ContentType = contentType;
            this.ResponseFile.FileContent = buffer;
        }
        #endregion

        #region implemention of IResource

        /// <summary>
        /// 当客户端浏览器或调用者请求访问URIResource对象时执行的Get方法（如果没有再继承类中处理Get请求则会抛出错误）
        /// </summary>
        public virtual void Get()
        {
            // Every verb throws by default, so a subclass handles only the verbs it overrides and
            // any other verb fails.
            throw new Exception("The method URIResource.Get() is not implemented.");
        }

        /// <summary>
        /// 当客户端浏览器或调用者请求访问URIResource对象时执行的Post方法（如果没有再继承类中处理Post请求则会抛出错误）
        /// </summary>
        public virtual void Post()
        {
            throw new Exception("The method URIResource.Post() is not implemented.");
        }
        /// <summary>
        /// 当客户端浏览器或调用者请求访问URIResource对象时执行的Put方法（如果没有再继承类中处理Put请求则会抛出错误）
        /// </summary>
        public virtual void Put()
        {
            throw new Exception("The method URIResource.Put() is not implemented.");
        }

        /// <summary>
        /// 当客户端浏览器或调用者请求访问URIResource对象时执行的Delete方法（如果没有再继承类中处理Delete请求则会抛出错误）
        /// </summary>
        public virtual void Delete()
        {
            throw new Exception("The method URIResource.Delete() is not implemented.");
        }

        #endregion

        #endregion
    }
}
