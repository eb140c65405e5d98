/*
 * Builds a request through a chain of setters, sends it, and exposes the outcome as a JSON
 * document, raw bytes and text. With the return-value parser on (the default), P sends the action
 * through URI with the document, the protocol and an IoC ticket in form fields, then parses the
 * reply with BPReturnValue into Document. With the parser off, P makes a plain HttpWebRequest and
 * keeps only the response bytes. Any failure clears _success, after which later P calls do nothing
 * and S and the callback form of P skip their callbacks. Errors go to the callback set with E, or
 * are thrown when none is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;

namespace WelroRa.URIResource
{
    public class UD
    {
        #region Property Define
        /// <summary>
        /// Reply text; it is emptied after a raw request, so Content then falls back to the bytes.
        /// </summary>
        private string _responsecontent;
        public string Content
        {
            get
            {
                // Prefers the reply text. If that is empty it decodes Bytes as UTF-8, and if both
                // are empty it returns an empty string.
                if (_responsecontent.Length >0) return _responsecontent;
                else
                {
                    if (_bytes.Length >0)
                        return System.Text.Encoding.UTF8.GetString(_bytes);
                    else return string.Empty;
                }
            }
        }

        private JsonData _document;
        public JsonData Document
        {
            get { return _document; }
        }
        private byte[] _bytes = new byte[0] { };
        public byte[] Bytes
        {
            get { return _bytes; }
        }

        /// <summary>
        /// Starts true and is only ever set to false in this class, so one failure disables later P
        /// calls on this instance.
        /// </summary>
        private bool _success = true;

        /// <summary>
        /// Chooses the path taken in P(action, assemblyName, namespaceName): true goes through URI
        /// and BPReturnValue, false makes a direct HTTP request.
        /// </summary>
        private bool  _Using_BPReturnValue_Parser = true;

        private string _protocol = null;
        private string _method = null;

        #endregion

        #region CallBackFunction Define
        public delegate void UDCallBack(UD helper);
        private UDCallBack _error_func = null;

        public delegate void ParameterCallBack(URI resource);
        private ParameterCallBack _parameter_func = null;

        public delegate void HttpWebRequestCallBack(HttpWebRequest request);
        private HttpWebRequestCallBack _httpwebrequest_func = null;
        #endregion

        #region Method Define

        protected string UnifyURIAction(string action)
        {
            // An action with "://" after its first character is a full address and passes through
            // unchanged.
            if (action.IndexOf("://") > 0) return action;
            string lowerAction = action.ToLower();
            // The prefix check ignores case, and any other action is placed under appcode/; e.g.
            // "user/list" becomes "appcode/user/list" while "RPC/x" stays as it is.
            if (   !lowerAction.StartsWith("appcode/")
                && !lowerAction.StartsWith("agent/")
                && !lowerAction.StartsWith("ipc/")
                && !lowerAction.StartsWith("rpc/")
                && !lowerAction.StartsWith("batch/") ) action = string.Format("appcode/{0}", action);
            return action;
        }

        public UD BPReturnValueParser(bool v)
        {
            _Using_BPReturnValue_Parser = v;
            return this;
        }
        public UD Protocol(string protocol)
        {
            _protocol = protocol;
            if (!_protocol.EndsWith("://")) _protocol = string.Format("{0}://", _protocol);
            return this;
        }
        public UD Setbytes(byte[] bytes)
        {
            _bytes = bytes;
            return this;
        }
        public UD Setdocument(string jsonstring)
        {
            // An empty string leaves the current document unchanged.
            if(jsonstring.Length > 0)
                _document = JsonMapper.ToObject(jsonstring);
            return this;
        }
        public UD Setdocument(JsonData jsondocument)
        {
            _document = jsondocument;
            return this;
        }
        public UD Setmethod(string method)
        {
            _method = method; 
            return this;
        }
        public UD SetParameter(ParameterCallBack _callback)
        {
            _parameter_func = _callback;
            return this;
        }
        public UD SetHttpWebRequest(HttpWebRequestCallBack _callback)
        {
            _httpwebrequest_func = _callback;
            return this;
        }
        #endregion
        #region Construct

        public UD()
        {
            // Defaults are the http protocol, the POST method, and empty text, bytes and document.
            _responsecontent = string.Empty;
            _document = JsonData.Empty;
            _bytes = new byte[0];
            _protocol = "http://";
            _method = "Post";
        }
        public UD(string jsonstring)
            : this()
        {
            if (jsonstring.Length > 0)
                _document = JsonMapper.ToObject(jsonstring);
            else
                _document = JsonData.Empty;
        }
        public UD(JsonData jsondocument)
            : this()
        {
            _document = jsondocument;
        }
        public UD(byte[] bytes)
            : this()
        {
            _bytes = bytes;
        }
        #endregion
        #region instance function

        public UD E(UDCallBack _error_callback)
        {
            _error_func = _error_callback;
            return this;
        }
        public void S(UDCallBack _success_callback)
        {
            // Runs the callback only if no earlier step failed; otherwise nothing happens.
            if (_success) _success_callback(this);
        }

        public UD P(string action)
        {
            // When IoC is ready, the assembly and namespace come from the URISecurity defaults;
            // otherwise both are empty strings.
            if( IoC.IsReady)
            {
                URISecurity sec = IoC.BuildUp<URISecurity>();
                return P(action,sec.DefaultAssembly,sec.DefaultNameSpace);
            }
            else
            {
                return P(action, string.Empty,string.Empty);
            }
        }

        public void P(string action, UDCallBack _success_callback)
        {
            P(action);
            // The callback runs only if this P call and all earlier ones succeeded.
            if (_success) _success_callback(this);
        }
        private void httpwebRequest(string location)
        {
            // Used only when the parser is off. The method is sent upper-cased, and the optional
            // callback can adjust the request before GetResponse sends it.
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(location);
            req.Method = _method.ToUpper();
            if(_httpwebrequest_func != null) _httpwebrequest_func(req);
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            {
                // HEAD replies have no body, so the response headers are stored as the bytes
                // instead.
                if (_method.ToLower() == "head")
                    _bytes = resp.Headers.ToByteArray();
                else if (resp.ContentLength < 0)
                {
                    // A negative ContentLength means the length is unknown, so the stream is
                    // copied to its end.
                    using (Stream rs = resp.GetResponseStream())
                    using (MemoryStream ms = new MemoryStream())
                    {
                        rs.CopyTo(ms);
                        _bytes = ms.ToArray();
                    }
                }
                else
                {
                    using (BinaryReader sr = new BinaryReader(resp.GetResponseStream(), Encoding.UTF8))
                    {
                        // Otherwise exactly ContentLength bytes are read.
                        _bytes = sr.ReadBytes((int)(resp.ContentLength));
                    }
                }
            }
            // Clearing the text makes Content decode these bytes.
            _responsecontent = string.Empty;
        }
        public UD P(string action,string assemblyName,string namespaceName)
        {
            // Once a call has failed, later calls return without sending anything.
            if (!_success) return this;
            if (!_Using_BPReturnValue_Parser)
            {
                try
                {
                    if ( action.IndexOf("://") < 0 )
                        httpwebRequest(string.Format("{0}{1}", _protocol, action));
                    else
                        httpwebRequest(action);
                }
                catch (Exception ex)
                {
                    // On failure the text and bytes are reset. With an error callback the text
                    // holds the whole exception message chain for it to read; otherwise the same
                    // message is thrown.
                    _success = false;
                    if (_error_func != null)
                    {
                        _responsecontent = URIException.DetailMessage(ex);
                        _bytes = new byte[0];
                        _error_func(this);
                    }
                    else 
                    { 
                        _responsecontent = string.Empty; 
                        _bytes = new byte[0];
                        throw new Exception(URIException.DetailMessage(ex));
                    }
                }
                // The raw path returns here without parsing, so Document is left unchanged.
                return this;
            }
            URI resource = URI.Instance(UnifyURIAction(action),assemblyName,namespaceName);
            // URI receives the method in lower case, which matches the cases of the switch below.
            resource.HttpMethod = _method.ToLower();

            // These form fields are read back by the receiving handler, for example the document
            // in syviviaApplet.
            resource.Form.Add("_syvivia_document",_document.ToJson());
            resource.Form.Add("_syvivia_protocol", _protocol);
            // This branch runs only with the parser on, so this field is always "1" here.
            resource.Form.Add("_syvivia_bpreturnvalue_parser", _Using_BPReturnValue_Parser ? "1" : "0");

            // The ticket's ID and Signature are sent in the fields below, together with the marker
            // that the call comes from C#.
            UDTicket ticket = IoC.BuildUp<UDTicket>();

            resource.Form.Add("_syvivia_codeiscalledfrom_csharp", "1");
            resource.Form.Add("_syvivia_codeiscalledfrom_csharp_ID", ticket.ID);
            resource.Form.Add("_syvivia_codeiscalledfrom_csharp_Signature", ticket.Signature);

            // The parameter callback runs after the standard fields are set, so it sees them and
            // can add its own.
            if (_parameter_func != null) _parameter_func(resource);

            // Any bytes set on this instance are sent as the request file.
            if (_bytes.Length > 0) resource.RequestFile.FileContent = _bytes;

            try
            {
                switch( _method.ToLower())
                {
                    case "post":
                        resource.Post();
                        _responsecontent = resource.Content;
                        break;
                    case "get":
                        resource.Get();
                        _responsecontent = resource.Content;
                        break;
                    case "put":
                        resource.Put();
                        _responsecontent = resource.Content;
                        break;
                    case "delete":
                        resource.Delete();
                        _responsecontent = resource.Content;
                        break;
                    default:
                        // Other method names are not sent; the "-ERR" text, the same form
                        // syviviaApplet.Err writes, goes through the parse below.
                        _responsecontent = string.Format("-ERR Method Name {0} Is Error", _method);
                        break;
                }
                // A response file replaces Bytes; otherwise Bytes is emptied so request bytes are
                // not taken for a reply.
                if (resource.ResponseFile.FileContent.Length > 0)
                    _bytes = resource.ResponseFile.FileContent;
                else
                    _bytes = new byte[0];
            }
            catch (Exception ex)
            {
                // Transport failures become "-ERR" text and go through the same parse below; the
                // error callback is not called here.
                _success = false;
                _bytes = new byte[0];
                _responsecontent = string.Format("-ERR {0}", URIException.DetailMessage(ex));
            }
            if (_responsecontent.Length > 0)
            {
                // BPReturnValue splits the reply text into Success, Error and Content.
                BPReturnValue retvalue = BPReturnValue.Parse(_responsecontent);
                if (!retvalue.Success)
                {
                    _success = false;
                    // An error that looks like a JSON object becomes the document; other text is
                    // wrapped, e.g. "timeout" becomes {"status":500,"message":"timeout"}, the same
                    // shape syviviaApplet.Err(int, string) builds.
                    if (retvalue.Error.StartsWith("{") && retvalue.Error.EndsWith("}"))
                    {
                        _document = JsonMapper.ToObject(retvalue.Error);
                    }else
                    {
                        _document = new JsonData(JsonType.Object);
                        _document["status"] = 500;
                        _document["message"] = retvalue.Error;
                    }
                    // Without an error callback the error text is thrown, so callers either set E
                    // or catch the exception.
                    if (_error_func != null) _error_func(this);
                    else throw new Exception(retvalue.Error);
                }
                else
                {
                    if(retvalue.Content.Length >0)
                    {
                        // Only text bracketed as a JSON object or array is parsed; anything else,
                        // e.g. "done", becomes {"document":"done"}.
                        if ((retvalue.Content.StartsWith("{") && retvalue.Content.EndsWith("}"))
                            || (retvalue.Content.StartsWith("[") && retvalue.Content.EndsWith("]")) )
                            _document = JsonMapper.ToObject(retvalue.Content);
                        else
                        {
                            _document = new JsonData(JsonType.Object);
                            _document["document"] = retvalue.Content;
                        }

                    }
                    else
                    {
                        _document = JsonData.Empty;
                    }
                }


            }
            else
            {
                // An empty reply leaves an empty document.
                _document = JsonData.Empty;
            }
            return this;

        }
        #endregion

        #region instance
        /// <summary>
        /// Static factories that match the constructors; Instance() starts from an empty document.
        /// </summary>
        public static UD Instance()
        {
            return new UD(JsonData.Empty);
        }
        public static UD Instance(string jsonstring)
        {
            return new UD(jsonstring);
        }
        public static UD Instance(JsonData jsondocument)
        {
            return new UD(jsondocument);
        }
        public static UD Instance(byte[] bytes)
        {
            return new UD(bytes);
        }
        #endregion
    }
}
