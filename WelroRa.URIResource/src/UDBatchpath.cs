/*
 * Runs one resource object in process. P resolves a "type@assembly" name, gets the object from
 * IoC, puts the request document as JSON into a form field, calls Post and parses the reply. A
 * reply starting with "-ERR" becomes an exception carrying the error text; any other reply counts
 * as success and is discarded.
 */
using System;
using System.Reflection;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 本地批处理: 以文档调用 "类型全名@程序集名" 的资源对象
    /// </summary>
    public class UDBatchpath
    {
        JsonData requestDocument;

        /// <summary>
        /// 构造批处理对象
        /// </summary>
        public UDBatchpath()
        {
            this.requestDocument = JsonData.Empty;
        }

        /// <summary>
        /// 交给资源对象的请求文档
        /// </summary>
        public JsonData RequestDocument
        {
            get {
                return this.requestDocument;
            }

            set {
                this.requestDocument = value;
            }
        }

        /// <summary>
        /// 运行 "类型全名@程序集名" 的资源对象的 Post
        /// </summary>
        public void P(string typeAtAssembly)
        {
            // "Example.Foo@Example" gives type "Example.Foo" in assembly "Example". A name without
            // '@' fails on parts[1].
            string[] parts = typeAtAssembly.Split('@');
            // The type lookup ignores case and returns null instead of throwing; the next check
            // turns a null into "Not Found".
            Type t = Assembly.Load(parts[1]).GetType(parts[0], false, true);
            if (t == null || t.GetInterface("IUriResource", true) == null) throw new Exception(string.Format("{0} Not Found", parts[0]));

            // A type registered with IoC gives the same object on every call; otherwise a new
            // object is built.
            IUriResource res = IoC.BuildUp(t) as IUriResource;
            res.Form.Add("_syvivia_document", this.requestDocument.ToJson());
            res.Post();
            BPReturnValue reply = BPReturnValue.Parse(res.Content);
            if (!reply.Success) throw new Exception(reply.Error);
        }
    }
}
