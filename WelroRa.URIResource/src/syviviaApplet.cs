/*
 * Base class for request handlers that can be called across application domains through .NET
 * Remoting. Invoke loads the path, form, query and uploaded bytes and settles the HTTP method. It
 * then dispatches by reflection to a public parameterless subclass method named from the path's
 * action, or falls back to the virtual Get, Post, Put or Delete. Handlers answer by setting
 * ContentType and Content through the "+OK"/"-ERR" helpers or by filling ResponseFile, and any
 * exception during dispatch becomes an Err reply. RequestDocument gives the JSON document that UD
 * sends in a form field.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;

namespace WelroRa.URIResource
{
    public class syviviaApplet : MarshalByRefObject, IUriResource
    {
        public syviviaApplet()
        {
            location = string.Empty;
            httpMethod = "Get";
            authenticationString = string.Empty;
            Root = string.Empty;
            pathData = new UriResourcePath();
            formData = new UriResourceNameValueCollection();
            queryData = new UriResourceNameValueCollection();
            requestFile = new UriResourceFile();
            // Loaded lazily from the "_syvivia_document" form field that UD.P sends; absent means
            // JsonData.Empty.
            _document.LoadObject = () => {
                if( Form.ContainsKey("_syvivia_document") )
                    return JsonMapper.ToObject(Form["_syvivia_document"]);
                else
                    return JsonData.Empty;
            };
            // Defaults to a "+OK" message, so a handler that sets nothing returns success.
            contentType = "text/message";
            content = "+OK";
            responseFile = new UriResourceFile();
        }
        #region MSG
        public void Msg(string msg)
        {
            ContentType = "text/message";
            // e.g. Msg("done") sets Content to "+OK done".
            Content = string.Format("+OK {0}",msg);
        }
        public void Err(string err)
        {
            ContentType = "text/message";
            Content = string.Format("-ERR {0}", err);
        }
        public void Msg(JsonData doc)
        {
            Msg(doc.ToJson());
        }
        public void Err(JsonData doc)
        {
            Err(doc.ToJson());
        }
        public void Err(int error, string msg)
        {
            // Builds {"status":error,"message":msg}, the same shape UD produces for errors that
            // are not JSON.
            JsonData doc = new JsonData(JsonType.Object);
            doc["status"] = error;
            doc["message"] = msg;
            Err(doc.ToJson());
        }
        #endregion
        #region MIME
        // 以MIME 文本返回
        protected void Html(string content)
        {
            ContentType = "text/html";
            Content = content;

        }
        // 以文件返回
        protected void File(string fileName)
        {
            // Reads the whole file into ResponseFile; only the file name without its directory is
            // sent.
            ContentType = "application/octect-stream";
            ResponseFile.FileName = new FileInfo(fileName).Name;
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (BinaryReader binaryReader = new BinaryReader(fileStream))
                {
                    ResponseFile.FileContent = binaryReader.ReadBytes((int)fileStream.Length);
                }
            }
        }
        protected  void File(string fileName,byte[] fileContent)
        {
            ContentType = "application/octect-stream";
            ResponseFile.FileName = fileName;
            ResponseFile.FileContent = fileContent;
        }
        // 以图片返回
        protected void Image(byte[] buffer)
        {
            ContentType = "application/image";
            ResponseFile.FileContent = buffer;
        }
        public void Binary(String contentType,byte[] buffer)
        {
            // Sets only the content type and the bytes; ResponseFile.FileName keeps whatever value
            // it had.
            ContentType = contentType;
            ResponseFile.FileContent = buffer;

        }

        #endregion MIME

        private String location;            // 请求服务的URI [初始值 为空字符串]
        private String httpMethod;          // 请求服务的HTTP方法  GET/POST/PUT/DELETE [初始值 GET]
        private String authenticationString;// 用户认证字符串 [初始值 为空字符串]
        public String Root { get; set; }    // 服务代理


        private UriResourcePath pathData;           // 来自于URI的路径值 [初始值 为空UriResourcePath]
        private UriResourceNameValueCollection formData;    // 来自于form的数据 [初始值 为空list<string,string>]
        private UriResourceNameValueCollection queryData;   // 来自于查询字符串 [初始值 为空list<string,string>]
        private UriResourceFile requestFile;                // 来自于上传的文件 [初始值 为空UriResourceFile]

        public String Location { get { return location; } set { location = value; } }                   // 请求服务的URI [初始值 为空字符串]
        public String HttpMethod { get { return httpMethod; } set { httpMethod = value; } }                     // 请求服务的HTTP方法  GET/POST/PUT/DELETE [初始值 GET]
        public String AuthenticationString { get { return authenticationString; } set { authenticationString = value; } }    // 用户认证字符串 [初始值 为空字符串]


        // 来自于URI的路径值 URI: /xxx/aaa/bbb -> UriResourcePath{xxx,aaa,bbb}  [初始值 为空UriResourcePath]
        public UriResourcePath Path { get { return pathData; } set { this.pathData = value; } }
        // 来自于form的数据  [初始值 为空list<string,string>]
        public UriResourceNameValueCollection Form { get { return formData; } set { this.formData = value; } }
        // 来自于查询字符串  URI: /xxx/aaa/bbb?a=b&c=d -> UriResourceNameValueCollection{{a,b},{c,d}}  [初始值 为空list<string,string>]
        public UriResourceNameValueCollection Query { get { return queryData; } set { this.queryData = value; } }
        // 来自于上传的文件 [初始值 为空UriResourceFile]
        public UriResourceFile RequestFile { get { return requestFile; } set { this.requestFile = value; } }

        private ObjectInstance<JsonData> _document = new ObjectInstance<JsonData>();
        /// <summary>
        /// The loader set in the constructor looks in Form, so this is meant to be read after
        /// Invoke has copied the form fields.
        /// </summary>
        public JsonData RequestDocument { get { return _document.Instance; } }

        private String contentType;     // 返回的填充数据的数据类型 [初始为 "text/message"]
        public String ContentType { get { return contentType; } set { contentType = value; } }
        private String content;         // 返回的填充数据          [初始为 "+OK"]
        public String Content { get { return content; } set { content = value; } }

        private UriResourceFile responseFile;                // 返回给请求端的文件 [初始值 为空UriResourceFile]
        public UriResourceFile ResponseFile { get { return responseFile; } set { this.responseFile = value; } }

        public virtual void Get()
        {
            // Each default verb handler replies with an -ERR message, so subclasses override the
            // verbs they support.
            Err("The method syviviaApplet.Get() is not implemented.");
        }
        public virtual void Post()
        {
            Err("The method syviviaApplet.Post() is not implemented.");
        }
        public virtual void Put()
        {
            Err("The method syviviaApplet.Put() is not implemented.");
        }
        public virtual void Delete()
        {
            Err("The method syviviaApplet.Delete() is not implemented.");
        }
        public void Invoke(string verb, string[] path, UriResourceNameValueCollection form, UriResourceNameValueCollection query,byte[] bytes)
        {
            // Form and query entries are added to this instance's collections rather than
            // replacing them.
            pathData.Assign(path);
            foreach (string key in form.Keys)
            {
                formData.Add(key, form[key]);
            }
            requestFile.FileContent = bytes;
            // Gives the verb a capital first letter, e.g. "POST" or "post" becomes "Post"; verb
            // must have at least one character.
            httpMethod = verb[0].ToString().ToUpper() + verb.ToLower().Substring(1);
            foreach (string key in query.Keys)
            {
                // A "httpmethod" query value overrides the verb: put, del and get map to Put,
                // Delete and Get, other values are ignored, and the key itself is not copied into
                // Query.
                if (key == "httpmethod")
                {
                    string queryMethod = query[key].ToLower();
                    if (queryMethod == "put")
                        httpMethod = "Put";
                    else if (queryMethod == "del")
                        httpMethod = "Delete";
                    else if (queryMethod == "get")
                        httpMethod = "Get";
                }
                else
                {
                    queryData.Add(key, query[key]);
                }
            }
            try
            {
                // e.g. action "list" on a Post looks for list_Post, then list, then falls back to
                // Post(); on a Get only list_Get is tried before Get().
                if (Path.Actionstring.Length > 0)
                {
                    string toMethodName = Path.Actionstring + "_" + HttpMethod;
                    MethodInfo method = FindActionMethod(toMethodName);
                    if (method != null)
                    {
                        // Reflection wraps an action's exceptions in TargetInvocationException, so
                        // the Err text below includes the inner message after " => ".
                        method.Invoke(this, null);
                        return;
                    }
                    if (HttpMethod.Equals("post", StringComparison.OrdinalIgnoreCase))
                    {
                        toMethodName = Path.Actionstring;
                        method = FindActionMethod(toMethodName);
                        if (method != null)
                        {
                            method.Invoke(this, null);
                            return;
                        }
                    }
                }
                // A method outside these four, such as "Head", is not dispatched and keeps the
                // default "+OK" reply.
                if (HttpMethod == "Get")
                    Get();
                else if (HttpMethod == "Post")
                    Post();
                else if (HttpMethod == "Put")
                    Put();
                else if (HttpMethod == "Delete")
                    Delete();
            }
            catch (Exception ex)
            {
                // Any exception, including an ambiguous overloaded action name from GetMethod,
                // becomes an -ERR reply carrying the full message chain.
                Err(URIException.DetailMessage(ex));
            }
        }
        // 仅查找派生处理类中声明的无参数动作方法
        private MethodInfo FindActionMethod(string name)
        {
            // Public parameterless methods declared in a subclass are the only ones accepted, so
            // private helpers and base members such as Get or Msg cannot be called as actions by name.
            MethodInfo method = this.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // Name lookup ignores case, so "List_post" matches a method named List_Post.
            if (method == null || method.GetParameters().Length != 0)
                return null;
            // GetBaseDefinition maps an override back to where it was first declared, so overrides
            // of Get, Post, Put or Delete count as syviviaApplet members and are rejected.
            Type declaringType = method.GetBaseDefinition().DeclaringType;
            if (declaringType == null || !declaringType.IsSubclassOf(typeof(syviviaApplet)))
                return null;
            return method;
        }
        /// <summary>
        /// 保持该对象不被垃圾回收(GC)
        /// 远程调用是跨程序的，需要保持该对象不被GC
        /// </summary>
        public override object InitializeLifetimeService()
        {
            ILease lease = (ILease) base.InitializeLifetimeService();
            // Lease settings can be changed only while the lease is in its initial state; a zero
            // InitialLeaseTime makes the lease never expire.
            if (lease.CurrentState == LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.Zero;
            }
            return lease;
        }


        #region UD
        /// <summary>
        /// Helpers for starting a UD request from inside a handler, matching the UD constructors.
        /// </summary>
        public UD UD()
        {
            return new UD();
        }
        public UD UD(string jsonstring)
        {
            return new UD(jsonstring);
        }
        public UD UD(JsonData jsondocument)
        {
            return new UD(jsondocument);
        }
        public UD UD(byte[] bytes)
        {
            return new UD(bytes);
        }
        #endregion
    }
}
