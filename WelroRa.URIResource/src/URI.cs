namespace WelroRa.URIResource {
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Net;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web;

    /// <summary>
    /// URIResource 定位符对象
    /// </summary>
    /// <remarks>
    /// 应用程序对象 (Applet Type ) URI 协议 :
    /// <pre>
    /// applet://&lt;appcode|ipc&gt;/AssemblyName/TypeName/ActionName + Form -> POST
    /// applet://&lt;appcode|ipc&gt;/AssemblyName/TypeName/ActionName?Param1=Value1&amp;Param2=Value2 ... + Form -> POST
    /// applet://&lt;appcode|ipc&gt;/AssemblyName/TypeName/NestedTypeName/ActionName + Form -> POST
    /// applet://&lt;appcode|ipc&gt;/AssemblyName/TypeName/NestedTypeName/ActionName?Param1=Value1&amp;Param2=Value2 ... + Form -> POST
    /// applet://&lt;appcode|ipc&gt;/AssemblyName/TypeName + Form -> POST
    /// </pre>
    /// rpc:协议的请求 将转换为 applet://agent 格式的请求
    /// </remarks>
    public class URI : IUriResource {
        /// <summary>
        /// Every string starts empty and every collection and file holder starts new, so the Count
        /// checks on Path, Form and Query work before anything is assigned.
        /// </summary>
        protected URI() {
            this.location = string.Empty;
            this.httpMethod = string.Empty;
            this.authenticationString = string.Empty;
            this.pathData = new UriResourcePath();
            this.formData = new UriResourceNameValueCollection();
            this.queryData = new UriResourceNameValueCollection();
            this.requestFile = new UriResourceFile();
            this.contentType = string.Empty;
            this.content = string.Empty;
            this.responseFile = new UriResourceFile();
        }

        /// <summary>
        /// The System.Uri built here is what InvokeHttpVerb parses.
        /// </summary>
        protected URI(string location) : this() {
            this.location = location;
            // A location that already has a scheme is kept exactly as given. Only a location
            // without one is rewritten below.
            if (this.location.IndexOf("://") < 0) {
                string lowerLocation = this.location.ToLower();

                if (!lowerLocation.StartsWith("appcode/")
                 && !lowerLocation.StartsWith("ipc/")
                 && !lowerLocation.StartsWith("rpc/")
                 && !lowerLocation.StartsWith("agent/")
                 && !lowerLocation.StartsWith("batch/")) {
                    this.location = string.Format("applet://appcode/{0}", this.location);
                }
                else {
                    this.location = "applet://" + this.location;
                }
            }

            // System.Uri throws UriFormatException for text it cannot parse, so a malformed
            // locator fails at construction rather than during dispatch.
            uri = new Uri(this.location);
        }

        /// <summary>
        /// 构造UriResource对象
        /// </summary>
        /// <param name="location">UriResource对象的定位符</param>
        /// <param name="defaultAssemblyName">应用程序所在的程序集名</param>
        /// <param name="defaultNameSpaceName">应用程序对象所在的命名空间</param>
        public URI(string location, string defaultAssemblyName, string defaultNameSpaceName) : this(location) {
            // Of the handlers, only appcode() reads these two values. It loads defaultAssemblyName
            // and prefixes its type lookups with defaultNameSpaceName.
            this.defaultNameSpaceName = defaultNameSpaceName;
            this.defaultAssemblyName = defaultAssemblyName;
        }

        #region IUriResourceExtension 扩展之用于处理应用程序对象的响应升级

        /// <summary>
        /// 定义响应消息中的错误信息 -ERR xxxxx
        /// </summary>
        /// <param name="err">消息字符串</param>
        protected void Err(string err) {
            // Uses the same "-ERR " prefix as URIResource.Err. InvokeHttpVerb and ipc() report
            // caught exceptions through it.
            ContentType = "text/message";
            Content = string.Format("-ERR {0}", err);
        }

        #endregion
        /// <summary>
        /// Built once in the constructor. InvokeHttpVerb parses this Uri, not the Location
        /// property. A Location assigned later only changes the value Execute copies onto the
        /// resource.
        /// </summary>
        Uri uri;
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
        string defaultNameSpaceName = string.Empty;
        string defaultAssemblyName = string.Empty;
        /// <summary>
        /// typeName and assemblyName stay empty until InvokeHttpVerb fills them from the path
        /// segments. appcode() may also lengthen typeName while it searches for nested types.
        /// </summary>
        string typeName = string.Empty;
        string assemblyName = string.Empty;

        /// <summary>
        /// 获取或设置 URI 完整字符串
        /// </summary>
        public string Location {
            get {
                return this.location;
            }

            set {
                this.location = value;
            }
        }

        /// <summary>
        /// 获取或设置 操作行为( Get | Post | Put | Delete )
        /// </summary>
        public string HttpMethod {
            get {
                return this.httpMethod;
            }

            set {
                this.httpMethod = value;
            }
        }

        /// <summary>
        /// 获取或设置 认证或授权字符串
        /// </summary>
        public string AuthenticationString {
            get {
                return this.authenticationString;
            }

            set {
                this.authenticationString = value;
            }
        }

        /// <summary>
        /// 获取或设置 资源路径
        /// </summary>
        public UriResourcePath Path {
            get {
                return this.pathData;
            }

            set {
                this.pathData = value;
            }
        }

        /// <summary>
        /// 获取或设置 URL 请求的 Post 窗体数据的集合
        /// </summary>
        public UriResourceNameValueCollection Form {
            get {
                return this.formData;
            }

            set {
                this.formData = value;
            }
        }

        /// <summary>
        /// 获取或设置 URL 请求的 Get 请求字符串的集合
        /// </summary>
        public UriResourceNameValueCollection Query {
            get {
                return this.queryData;
            }

            set {
                this.queryData = value;
            }
        }

        /// <summary>
        /// 获取或设置 上传文件对象
        /// </summary>
        public UriResourceFile RequestFile {
            get {
                return this.requestFile;
            }

            set {
                this.requestFile = value;
            }
        }

        /// <summary>
        /// 获取或设置 HttpContext.Current.Response.ContentType
        /// </summary>
        public string ContentType {
            get {
                return this.contentType;
            }

            set {
                this.contentType = value;
            }
        }

        /// <summary>
        /// 获取或设置 HttpContext.Current.Response.Write(UriResource.Content)
        /// </summary>
        public string Content {
            get {
                return this.content;
            }

            set {
                this.content = value;
            }
        }

        /// <summary>
        /// 获取或设置响应文件对象
        /// </summary>
        public UriResourceFile ResponseFile {
            get {
                return this.responseFile;
            }

            set {
                this.responseFile = value;
            }
        }

        /// <summary>
        /// 调用 Http 的 Get 操作
        /// </summary>
        public void Get() {
            // Each verb method stores its name with this exact casing. Execute and rpc() compare
            // HttpMethod against "Get", "Post", "Put" and "Delete" case-sensitively in several
            // places.
            this.httpMethod = "Get";
            InvokeHttpVerb();
        }

        /// <summary>
        /// 调用 Post 操作
        /// </summary>
        public void Post() {
            this.httpMethod = "Post";
            InvokeHttpVerb();
        }

        /// <summary>
        /// 调用 Put 操作
        /// </summary>
        public void Put() {
            this.httpMethod = "Put";
            InvokeHttpVerb();
        }

        /// <summary>
        /// 调用 Delete 操作
        /// </summary>
        public void Delete() {
            this.httpMethod = "Delete";
            InvokeHttpVerb();
        }

        /// <summary>
        /// 调用 Http 操作
        /// </summary>
        public void InvokeHttpVerb() {
            // This is the parser state: 0 means the next segment is the assembly name, 1 the type
            // name, and 2 a Path segment. appcode and batch hosts start at 1, so their first
            // segment is the type. appcode() takes its assembly from defaultAssemblyName instead.
            int parseLocationCondition = 0;

            string authority = uri.Authority.ToLower();
            if (authority == "appcode" || authority == "batch") parseLocationCondition = 1;

            List<string> newPathList = new List<string>();

            foreach (string item in uri.LocalPath.TrimStart('/').TrimEnd('/').Split('/')) {
                if (item.Trim().Length == 0) continue;

                switch (parseLocationCondition) {
                    case 0:
                        this.assemblyName = item;
                        parseLocationCondition = 1;
                        break;

                    case 1:
                        typeName = item;
                        parseLocationCondition = 2;
                        break;

                    case 2:
                        newPathList.Add(item);
                        break;
                }
            }

            // Path is replaced only when segments remain. A locator with no extra segments
            // therefore leaves a Path the caller set beforehand.
            if (newPathList.Count > 0) this.Path.Assign(newPathList.ToArray());

            // Each value is URL-decoded, but the key is not. A pair is added only when its key is
            // absent, so entries already in Query win over the locator's. A pair must split into
            // exactly two parts on '=', so "a" and "a=b=c" are dropped.
            foreach (string pair in uri.Query.TrimStart('?').Split('&')) {
                if (pair.Trim().Length == 0) continue;
                string[] keyValue = pair.Split('=');
                if (keyValue.Length == 2) {
                    if (!this.Query.ContainsKey(keyValue[0])) this.Query.Add(keyValue[0], HttpUtility.UrlDecode(keyValue[1]));
                }
            }

            // Only exceptions raised inside a handler are caught. They become a -ERR response
            // instead of leaving InvokeHttpVerb. rpc and agent share the default branch's handler.
            try {
                switch (uri.Authority.ToLower()) {
                    case "appcode":
                        appcode();
                        break;

                    case "rpc":
                    case "agent":
                        rpc();
                        break;

                    case "ipc":
                        ipc();
                        break;

                    case "batch":
                        batch();
                        break;

                    default:
                        rpc();
                        break;
                }
            }
            catch (Exception ex) {
                Err(URIException.DetailMessage(ex));
            }
        }


        /// <summary>
        /// Looks for a public instance method with no parameters, matching funcN ignoring case. The
        /// search starts at the resource's runtime type and walks base types up to, but not
        /// including, object. It stops at the first type that yields a match. When no method is
        /// found it returns null.
        /// </summary>
        MethodInfo getMethodInfo(IUriResource res, string funcN) {
            MethodInfo mi = null;
            for (Type t = res.GetType(); !t.Equals(typeof(object)); t = t.BaseType) {
                mi = t.GetMethod(funcN, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase, Type.DefaultBinder, new Type[0], new ParameterModifier[0]);
                if (mi != null) {
                    break;
                }
            }

            // PS check: the user ticket's PS value is lowercased and split on commas. The call is
            // allowed only if some trimmed entry equals one of the method's PSAttribute values.
            // Otherwise an exception naming the method is thrown. Example: attributes "admin" and
            // "audit" with ticket "guest, Audit" pass, because " audit" trims to "audit".
            if (mi != null) {
                //URIResource res, MethodInfo mi安全检测
                List<string> _PSList = new List<string>();
                foreach (Attribute attr in Attribute.GetCustomAttributes(mi, typeof(PSAttribute))) {
                    PSAttribute pa = attr as PSAttribute;
                    if (pa == null) continue;

                    _PSList.Add(pa.PS.ToLower());
                }

                if (_PSList.Count > 0) {
                    // 用户票据的 PS 以逗号分隔, 逐项完全比较
                    string[] vstr_ps = IoC.BuildUp<URISecurity>().getUserticketKeyValue("PS").ToLower().Split(',');
                    if (!_PSList.Exists(p => Array.Exists(vstr_ps, v => v.Trim() == p))) throw new Exception(string.Format("{0} No Allow Execution", mi.Name));
                }
            }

            return mi;
        }

        /// <summary>
        /// Drops the first Path segment once it has been consumed as a nested type name. Example:
        /// [Cart, Add] becomes [Add]. An empty Path is left alone.
        /// </summary>
        void adjustResourcePath(IUriResource res) {
            if (this.Path.Count > 0) {
                List<string> newPaths = new List<string>();
                for (int i = 1; i < this.Path.Count; i++) newPaths.Add(this.Path[i]);
                this.Path.Assign(newPaths.ToArray());
            }
        }

        /// <summary>
        /// Resolves one level only. It applies when Path[0] names a nested type of t, public or not
        /// and matched ignoring case, that implements IUriResource. That type is built through IoC,
        /// returned with its Type through the ref parameters, and its segment is removed from Path.
        /// Otherwise res and entityType stay as passed in, so callers test for null and fall back
        /// to t.
        /// </summary>
        void GetNestedURIResource(System.Type t, ref IUriResource res, ref System.Type entityType) {
            if (this.Path.Count < 1) return;
            Type nestedType = t.GetNestedType(this.Path[0], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
            if (nestedType != null && nestedType.GetInterface("IUriResource", true) != null) {
                IUriResource _entity = IoC.BuildUp(nestedType) as IUriResource;
                res = _entity;
                entityType = nestedType;
                adjustResourcePath(res);
            }
        }

        /// <summary>
        /// Dispatch tries three steps in order and stops at the first that succeeds: a
        /// ViewAttribute page for Get, then a named action method, then the verb method itself.
        /// Whichever runs, the resource's response is then copied back into this URI.
        /// </summary>
        void Execute(IUriResource res, Type entityType) {
            res.Location = this.location;
            res.HttpMethod = this.httpMethod;
            // Path, Query and Form are handed over as references and only when non-empty. An empty
            // one leaves the resource its own fresh collection.
            if (this.Path.Count > 0) res.Path = this.Path;
            if (this.Query.Count > 0) res.Query = this.Query;
            if (this.Form.Count > 0) res.Form = this.Form;
            // Only the file name and bytes are copied, into the RequestFile object the resource
            // already holds.
            if (this.RequestFile.FileContent.Length > 0) {
                res.RequestFile.FileName = this.RequestFile.FileName;
                res.RequestFile.FileContent = this.RequestFile.FileContent;
            }

            bool executeFlag = false;
            // ViewAttribute 相关
            if (res.HttpMethod == "Get") {
                // With a non-empty Actionstring, the ViewAttribute whose Name equals it (ignoring
                // case) supplies the page. Without one, the attribute named "default" does. The
                // page is emitted as text/html-aspx, the same form as URIResource.Aspx.
                string actionString = res.Path.Actionstring;
                foreach (Attribute attr in Attribute.GetCustomAttributes(entityType, typeof(ViewAttribute))) {
                    ViewAttribute va = attr as ViewAttribute;
                    if (va != null) {
                        if (actionString.Length > 0) {
                            if (va.Name.Equals(actionString, StringComparison.OrdinalIgnoreCase))  // /Pagename
                            {
                                res.ContentType = "text/html-aspx";
                                res.Content = va.Page;
                                executeFlag = true;
                                break;
                            }
                        }
                        else {
                            if (va.Name.Equals("default", StringComparison.OrdinalIgnoreCase))   // /
                            {
                                res.ContentType = "text/html-aspx";
                                res.Content = va.Page;
                                executeFlag = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (!executeFlag) {
                // For Post, a method named exactly like the Actionstring is tried first. For every
                // verb, Actionstring_Verb is tried next, e.g. Save_Get for a Get of .../Save and
                // Save_Post after Save for a Post. Both lookups pass through getMethodInfo, so a
                // PS refusal throws out to InvokeHttpVerb.
                if (res.Path.Actionstring.Length > 0) {
                    //String & String_Get | String_Post | String_Put | String_Delete
                    if (this.HttpMethod.Equals("Post", StringComparison.OrdinalIgnoreCase)) {
                        string actionFuncN = res.Path.Actionstring;
                        MethodInfo _methodInfo = getMethodInfo(res, actionFuncN);
                        if (_methodInfo != null) {
                            _methodInfo.Invoke(res, null);
                            executeFlag = true;
                        }
                    }

                    if (!executeFlag) {
                        string actionFuncN = res.Path.Actionstring + "_" + this.HttpMethod;
                        MethodInfo _methodInfo = getMethodInfo(res, actionFuncN);
                        if (_methodInfo != null) {
                            _methodInfo.Invoke(res, null);
                            executeFlag = true;
                        }
                    }
                }
            }

            if (!executeFlag) {
                // The verb method is looked up here only for the existence and PS check. The call
                // itself goes through the interface. URIResource's base verb methods answer with a
                // not-implemented -ERR.
                string actionFuncN = res.HttpMethod; // Get|Post|Put|Delete
                MethodInfo _methodInfo = getMethodInfo(res, actionFuncN);

                if (_methodInfo != null) {
                    if (res.HttpMethod == "Get") res.Get();
                    else if (res.HttpMethod == "Post") res.Post();
                    else if (res.HttpMethod == "Put") res.Put();
                    else if (res.HttpMethod == "Delete") res.Delete();
                }
            }

            // ResponseFile is taken by reference, so this URI and the resource share one file
            // object afterwards.
            this.ContentType = res.ContentType;
            this.Content = res.Content;
            this.ResponseFile = res.ResponseFile;
        }

        /// <summary>
        /// 执行本地的程序集的URIResource对象
        /// </summary>
        void appcode() {
            IUriResource _entity = null;
            Type entityType = null;

            // A locator with no type segment is rejected before any assembly is loaded.
            if (this.typeName.Length == 0) throw new Exception(string.Format("资源路径格式错误 ! {0}", this.Location));

            // The namespace is made to end with a dot so that concatenation yields Namespace.Type.
            // An empty namespace stays empty and the lookups use bare names.
            if (this.defaultNameSpaceName.Length > 0) {
                if (!this.defaultNameSpaceName.EndsWith(".")) this.defaultNameSpaceName = string.Format("{0}.", this.defaultNameSpaceName);
            }

            // Dictionary.Get receives the assembly name as key and a builder that loads it. A load
            // failure is rethrown as an exception naming the assembly.
            Assembly _asm = Dictionary.Get<Assembly>(this.defaultAssemblyName, () => {
                try {
                    return Assembly.Load(this.defaultAssemblyName);
                }
                catch {
                    throw new Exception(string.Format("加载程序集 {0} 失败 !", this.defaultAssemblyName));
                }
            });

            // The role value from the user ticket. When it is empty, the role-specific lookup
            // below is skipped.
            string rs = IoC.BuildUp<URISecurity>().getUserticketKeyValue("RS");

            // 优先加载 : DefaultNameSpace + RS_ + TypeName
            // RS : ROLE_ServiceCode
            Type t;
            // Lookup order, each step only if the previous one found nothing: Namespace.RS_Type,
            // which must derive from URIResource; then Namespace._Type, gated by RSAttribute; then
            // Namespace.Type for trusted in-process callers. Example: namespace App, RS Mgr and
            // type Order tries App.Mgr_Order, then App._Order, then App.Order. All type names
            // match ignoring case.
            if (rs.Length > 0) {
                t = _asm.GetType(defaultNameSpaceName + rs + "_" + this.typeName, false, true);
                if (t != null && t.IsSubclassOf(typeof(URIResource))) {
                    if (this.Path.Count > 0) GetNestedURIResource(t, ref _entity, ref entityType);
                    if (_entity == null) {
                        _entity = IoC.BuildUp(t) as IUriResource;
                        entityType = t;
                    }
                }
            }

            //DefaultNameSpace + _ + TypeName
            if (_entity == null) {
                t = _asm.GetType(defaultNameSpaceName + "_" + this.typeName, false, true);
                if (t != null && t.GetInterface("IUriResource", true) != null) {
                    bool vflag = true;
                    Attribute[] vattrs = Attribute.GetCustomAttributes(t, typeof(RSAttribute));
                    // A _Type class with RSAttribute is used only if some attribute's RS equals
                    // the ticket RS, ignoring case. An empty ticket RS never matches. Without the
                    // attribute, the class is used with no RS check.
                    if (vattrs.Length > 0) //如果标注了RSAttribute
                    {
                        vflag = false;
                        foreach (Attribute vattr in vattrs) {
                            RSAttribute _depRS = vattr as RSAttribute;
                            if (_depRS != null && rs.Length > 0) {
                                if (_depRS.RS.Equals(rs, StringComparison.OrdinalIgnoreCase)) vflag = true;
                            }
                        }
                    }

                    if (vflag) {
                        if (this.Path.Count > 0) GetNestedURIResource(t, ref _entity, ref entityType);

                        if (_entity == null) {
                            _entity = IoC.BuildUp(t) as IUriResource;
                            entityType = t;
                        }
                    }
                }
            }

            //客户端标识为C#调用的资源对象
            if (_entity == null && Form.ContainsKey("_syvivia_codeiscalledfrom_csharp")) {
                //认证信任
                if (trustedCall()) {
                    // Reached only when the form carries the in-process caller marker and
                    // trustedCall accepts its ticket.
                    t = _asm.GetType(defaultNameSpaceName + typeName, false, true);
                    if (t != null && t.GetInterface("IUriResource", true) != null) {
                        if (this.Path.Count > 0) GetNestedURIResource(t, ref _entity, ref entityType);
                        if (_entity == null) {
                            _entity = IoC.BuildUp(t) as IUriResource;
                            entityType = t;
                        }
                    }

                    // Deeper search: walks Path, extending typeName one segment at a time until
                    // typeName + "." + segment names an IUriResource type. The segments after the
                    // match become the new Path. Example: typeName Mod and Path [Sub, Order, Save]
                    // tries Mod.Sub, then Mod.Sub.Order. If that matches, Path becomes [Save].
                    // These names do not get the default namespace prefix.
                    if (_entity == null && this.Path.Count > 0) {
                        // appcode://ns/assemblyName/userTypeName/nestedTypenName1/nestedTypenName1/action 
                        for (int i = 0; i < Path.Count; i++) {
                            Type nestedType = _asm.GetType(typeName + "." + Path[i], false, true);
                            if (nestedType != null && nestedType.GetInterface("IUriResource", true) != null) {
                                List<string> newPaths = new List<string>();
                                for (int j = i + 1; j < Path.Count; j++) newPaths.Add(Path[j]);
                                this.Path.Assign(newPaths.ToArray());
                                if (this.Path.Count > 0) GetNestedURIResource(nestedType, ref _entity, ref entityType);
                                if (_entity == null) {
                                    _entity = IoC.BuildUp(nestedType) as IUriResource;
                                    entityType = nestedType;
                                }
                                break;
                            }
                            else {
                                typeName = typeName + "." + Path[i];
                            }
                        }
                    }
                }
            }

            // An unresolved type is reported as "<location> Not Found" in the response instead of
            // being thrown.
            if (_entity == null) Err(string.Format("{0} Not Found", this.location));
            else Execute(_entity, entityType);
        }

        /// <summary>
        /// 调用 rpc:// Service 
        /// </summary>
        void rpc() {
            // Builds a target URL, sends the request with WebClient, then unpacks the reply into
            // Content and ResponseFile.
            string vstr_apppathstring = string.Empty;

            string vuri_host_lower = uri.Authority.ToLower();
            if (vuri_host_lower == "rpc" || vuri_host_lower == "agent") {
                #region "rpc://<assemblyname>|<rpcpoint>/<typename>/<action>/<action>/<action>... ..."
                string vstr_arpc_point = string.Empty;
                // A trusted caller may name the endpoint in the form's rpc_point field. Otherwise
                // URIMap is looked up with the assembly segment. Example: point host:8080/app,
                // type Order and Path [Save] give host:8080/app/Order/Save.
                if (Form.ContainsKey("rpc_point") && trustedCall()) vstr_arpc_point = Form["rpc_point"];
                else {
                    if (URIMap.Instance.Contains(this.assemblyName)) vstr_arpc_point = URIMap.Instance[this.assemblyName];
                }

                if (vstr_arpc_point.Length == 0) throw new Exception("rpc_point Not Found ! You must add URIMap item or rpc_point parameter.");

                vstr_apppathstring = string.Format("{0}/{1}", vstr_arpc_point, this.typeName);

                if (Path.Count > 0) {
                    for (int i = 0; i < Path.Count; i++) vstr_apppathstring += string.Format("/{0}", Path[i]);
                }
                #endregion
            }
            else {
                vstr_apppathstring = string.Format("{0}{1}", uri.Authority, uri.AbsolutePath);
            }


            string vstr_query = string.Empty;

            // The query string is rebuilt from the merged Query collection. Values are URL-encoded
            // and keys are used as they are.
            if (this.Query.Count > 0) {
                foreach (string key in Query.AllKeys) {
                    if (vstr_query.Length > 0) vstr_query += "&";
                    vstr_query += string.Format("{0}={1}", key, HttpUtility.UrlEncode(Query[key]));
                }
            }

            // Delete and Put are also signalled by an httpmethod query parameter, del or put, in
            // addition to the verb the upload uses.
            if (this.httpMethod == "Delete") {
                if (vstr_query.Length > 0) vstr_query += "&";
                vstr_query += "httpmethod=del";
            }
            else if (this.httpMethod == "Put") {
                if (vstr_query.Length > 0) vstr_query += "&";
                vstr_query += "httpmethod=put";
            }

            if (vstr_query.Length > 0) vstr_apppathstring += string.Format("?{0}", vstr_query);

            if (vstr_apppathstring.IndexOf("://") < 0) {
                string vstr_protocol = "http://";
                if (Form.ContainsKey("_syvivia_protocol") && trustedCall()) vstr_protocol = Form["_syvivia_protocol"];
                vstr_apppathstring = string.Format("{0}{1}", vstr_protocol, vstr_apppathstring);
            }

            using (WebClient webClient = new WebClient()) {
                webClient.Encoding = Encoding.UTF8;
                try {
                    byte[] response;
                    // Without an upload, Get fetches raw bytes, which are decoded as UTF-8 later,
                    // and other verbs send Form as name/value pairs. With an upload, the Form
                    // fields and the file go into a body built by WebClientFile, whose ContentType
                    // is set as the request header.
                    if (this.RequestFile.FileContent.Length == 0) {
                        if (this.httpMethod.Equals("Get", StringComparison.OrdinalIgnoreCase))
                            //Get请求                    
                            response = webClient.DownloadData(vstr_apppathstring); //不要使用 DownloadString, 因为可能存在编码问题
                        else   //Post | Put | Del                    
                            response = webClient.UploadValues(vstr_apppathstring, this.httpMethod.ToUpper(), Form);
                    }
                    else {
                        WebClientFile webClientFile = new WebClientFile();
                        foreach (string key in Form.Keys) {
                            webClientFile.SetFieldValue(key, Form[key]);
                        }

                        webClientFile.SetFieldValue("_syvivia_File", this.RequestFile.FileName, "application/octect-stream", this.RequestFile.FileContent);

                        byte[] wcfcontent = webClientFile.MergeContent();
                        webClient.Headers[HttpRequestHeader.ContentType] = webClientFile.ContentType;
                        response = webClient.UploadData(vstr_apppathstring, this.httpMethod.ToUpper(), wcfcontent);
                    }

                    // Reply parsing is on unless a form field sets the parser flag to 0 or less. A
                    // non-numeric flag makes int.Parse throw, and the catch below reports it.
                    int bpreturnvalueParser = 1;
                    if (Form.ContainsKey("_syvivia_bpreturnvalue_parser")) bpreturnvalueParser = int.Parse(Form["_syvivia_bpreturnvalue_parser"]);
                    if (bpreturnvalueParser > 0) {
                        //Binary Parse 
                        ContentType = "text/message";
                        using (MemoryStream _ms = new MemoryStream(response)) {
                            using (BinaryReader _br = new BinaryReader(_ms)) {
                                // A reply that starts with the 16 bytes "text/multistream" is
                                // framed as follows: an Int32 length, that many UTF-8 message
                                // bytes, an Int32 length, then that many file bytes. BinaryReader
                                // reads the lengths little-endian.
                                string marker = Encoding.UTF8.GetString(_br.ReadBytes(16));

                                if (marker == "text/multistream") {
                                    int _count = 0;

                                    //message
                                    _count = _br.ReadInt32();
                                    byte[] messageBuffer = _br.ReadBytes(_count);
                                    Content = Encoding.UTF8.GetString(messageBuffer);

                                    //File
                                    _count = _br.ReadInt32();
                                    ResponseFile.FileContent = _br.ReadBytes(_count);
                                }
                                else {
                                    //Call Old Site
                                    _ms.Position = 0;
                                    // Otherwise the stream is rewound and the first four bytes
                                    // decide. "+OK " or "-ERR" means the whole reply is the text
                                    // message. Anything else is kept as file bytes, with Content
                                    // set to "+OK".
                                    string prefix = Encoding.UTF8.GetString(_br.ReadBytes(4));
                                    if (prefix == "+OK " || prefix == "-ERR") {
                                        Content = Encoding.UTF8.GetString(response);
                                    }
                                    else {
                                        Content = "+OK";
                                        ResponseFile.FileContent = response;
                                    }
                                }
                            }
                        }
                    }
                    else {
                        //不包含字符串响应, 返回ResponseFile.FileContent.
                        Content = Encoding.UTF8.GetString(response);
                        // With parsing off, the raw reply is both decoded into Content and kept as
                        // the file bytes. ContentType keeps its current value.
                        ResponseFile.FileContent = response;
                    }
                }
                catch (Exception ex) {
                    // HTTP and parsing failures are reported as -ERR with the inner exception's
                    // message; they are not rethrown.
                    ContentType = "text/message";
                    Content = string.Format("-ERR {0}", URIException.InnerlMessage(ex));
                }
            }
        }

        /// <summary>
        /// 请求是否带有本进程 C# 调用的票据 (UDTicket); 只有这样的请求可用表单指定 rpc_point, ipc_point 与协议
        /// </summary>
        bool trustedCall() {
            // Reads the ID and signature from two form fields and leaves the decision to
            // UDTicket.Verify.
            return IoC.BuildUp<UDTicket>().Verify(Form["_syvivia_codeiscalledfrom_csharp_ID"], Form["_syvivia_codeiscalledfrom_csharp_Signature"]);
        }

        /// <summary>
        /// 使用 AppDomain 加载外部的程序集
        /// </summary>
        void ipc() {
            string vstr_appcode = string.Empty;

            // The endpoint is chosen the same way as in rpc(): the form's ipc_point for trusted
            // callers, otherwise URIMap keyed by the assembly segment. The value must be a path to
            // an existing assembly file.
            if (Form.ContainsKey("ipc_point") && trustedCall()) vstr_appcode = Form["ipc_point"];
            else {
                if (URIMap.Instance.Contains(this.assemblyName)) vstr_appcode = URIMap.Instance[this.assemblyName];
            }

            if (vstr_appcode.Length == 0) throw new Exception("ipc_point Not Found ! You must add URIMap item or ipc_point parameter.");

            FileInfo _fileInfo = new FileInfo(vstr_appcode);

            if (!_fileInfo.Exists) throw new Exception("File Not Exists");

            // The file name minus its last extension serves as the domain name, the assembly name
            // and the namespace prefix for both types created below. Example: Shop.Orders.dll
            // gives Shop.Orders.
            string domainName = _fileInfo.Name.Substring(0, _fileInfo.Name.LastIndexOf('.'));
            AppDomainSetup setup = new AppDomainSetup();
            // Setting the domain's base directory to the assembly's folder lets dependencies next
            // to it be found.
            setup.ApplicationBase = _fileInfo.DirectoryName;

            AppDomain ad = AppDomain.CreateDomain(domainName, null, setup);

            try {
                // When the global object has the expected type, it gets the folder as Root and
                // Load() runs before the applet is created.
                object globalObject = ad.CreateInstanceAndUnwrap(domainName, string.Format("{0}.syviviaAppletGlobal", domainName));

                syviviaAppletGlobal appletGlobal = globalObject as syviviaAppletGlobal;
                if (appletGlobal != null) {
                    appletGlobal.Root = _fileInfo.DirectoryName;
                    appletGlobal.Load();
                }

                // The applet type is the namespace prefix plus typeName. The true argument makes
                // the name match ignoring case.
                object appletObject = ad.CreateInstanceAndUnwrap(domainName, string.Format("{0}.{1}", domainName, this.typeName), true, BindingFlags.CreateInstance, null, null, null, null, null);

                syviviaApplet applet = appletObject as syviviaApplet;
                applet.Root = _fileInfo.DirectoryName;

                // The applet receives the verb, Path segments, form, query and upload bytes. Its
                // response fields are then read back into this URI.
                applet.Invoke(this.HttpMethod, this.Path.pathData, this.Form, this.Query, this.RequestFile.FileContent);

                this.ContentType = applet.ContentType;
                this.Content = applet.Content;
                this.ResponseFile = applet.ResponseFile;
            }
            catch (Exception ex) {
                Err(URIException.DetailMessage(ex));
            }
            finally {
                // Unloading happens in every case, failure included, so each call loads the
                // assembly into a fresh domain.
                AppDomain.Unload(ad);
                ad = null;
            }
        }

        /// <summary>
        /// 调用本地批处理算法
        /// </summary>
        void batch() {
            // The document form field, when present, is parsed as JSON into RequestDocument. Then
            // typeName and Path are joined with dots and P runs "name@typeName". Example: typeName
            // Jobs and Path [Daily, Sum] give Jobs.Daily.Sum@Jobs.
            UDBatchpath _bp = IoC.BuildUp<UDBatchpath>();
            if (Form.ContainsKey("_syvivia_document")) _bp.RequestDocument = JsonMapper.ToObject(Form["_syvivia_document"]);
            string _namespace = this.typeName;
            foreach (string pathItem in this.Path.pathData) {
                _namespace += ".";
                _namespace += pathItem;
            }

            _bp.P(string.Format("{0}@{1}", _namespace, this.typeName));
        }

        #region 构造URI
        /// <summary>
        /// 构造URI对象
        /// </summary>
        public static URI Instance(string location, string assembly, string namespac) {
            // Uses the given assembly and namespace directly, with no IoC lookup.
            return new URI(location, assembly, namespac);
        }

        /// <summary>
        /// 构造URI对象
        /// </summary>
        public static URI Instance(string location) {
            // When IoC is ready, the default assembly and namespace come from the configured
            // URISecurity. Otherwise both are empty strings.
            if (IoC.IsReady) {
                URISecurity _uriSecurity = IoC.BuildUp<URISecurity>();
                return new URI(location, _uriSecurity.DefaultAssembly, _uriSecurity.DefaultNameSpace);
            }
            else {
                return new URI(location, string.Empty, string.Empty);
            }
        }
        #endregion
    }
}
