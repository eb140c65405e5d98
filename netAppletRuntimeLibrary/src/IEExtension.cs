/*
 * Exposes a COM object that Internet Explorer page script creates to run an HTTP verb against an
 * ~/applet/localhost resource in the background and read back the result. Script fills the shared
 * URL and form-data fields through SetData or SetForm, then calls InvokeHttpVerb, which raises
 * OnDownloadStart and hands the verb to a BackgroundWorker. The worker rewrites the URL, sends the
 * form and stores the content or an -ERR message in returnValue; completion raises OnDownloadEnd,
 * after which script reads ReturnValue. Assemblies the runtime cannot find are loaded from the
 * runtime library root.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;
using WelroRa.URIResource;

namespace _netApplet_Runtime_Library
{
	[//可见性、类接口、用户客户端触发方式、
	ComVisible(true),
	ClassInterface(ClassInterfaceType.None),
	ComSourceInterfaces(typeof(IExtsEvent)),
	ProgId("jaldedor.syviviaApplet"),
	Guid("7AD5969C-640A-44f2-810B-BDC2AB00D69E")]
	public class IEExtension : IExtension, IObjectSafety
	{
        
        /// <summary>
        /// Result of the last request: empty while it runs, then the content or a message starting
        /// with -ERR.
        /// </summary>
        string returnValue;
        string hostUrl;
        UriResourceNameValueCollection formData;
        /// <summary>
        /// Set when a request starts, so the next SetData or SetForm begins a new collection
        /// instead of appending to one already sent.
        /// </summary>
        bool formDataSent;
        System.ComponentModel.BackgroundWorker backgroundWorker1;
        static bool assemblyResolveAdded = false;

        /// <summary>
        /// IExtsEvent 的事件: 开始下载与下载结束
        /// </summary>
        public event ExtsEventHandler OnDownloadStart;
        public event ExtsEventHandler OnDownloadEnd;

        public IEExtension()
        {
            returnValue = string.Empty;
            hostUrl = string.Empty;
            formData = new UriResourceNameValueCollection();
            
            this.backgroundWorker1 = new BackgroundWorker();
            this.backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
            // Runs after DoWork; e.Error is set only when DoWork throws outside its own try block,
            // such as on a null hostUrl or verb or a failed CreateDirectory, and that error then
            // replaces returnValue before script is told the download ended.
            this.backgroundWorker1.RunWorkerCompleted += (sender, e) => {
                if (e.Error != null) returnValue = string.Format("-ERR {0}", URIException.DetailMessage(e.Error));
                if (OnDownloadEnd != null) OnDownloadEnd();
            };
            
            // 每个进程只注册一次, 以免每个实例都留下一个处理程序
            if (!assemblyResolveAdded)
            {
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                assemblyResolveAdded = true;
            }
            
            
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string fileName = args.Name.Split(',')[0];
            string assemblyFile = string.Format("{0}\\{1}.dll", RuntimelibraryRoot, fileName);
            
            return File.Exists(assemblyFile) ? Assembly.LoadFile(assemblyFile) : null;

        }

        #region    backgroundWorker1_DoWork 异步工作，由客户端JS来触发 [DoWork]

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // 在副本上重构, SetData 给出的 url 留给下一次调用
            string hostUrl = this.hostUrl;
            // The prefix check ignores case; any other path sets an -ERR message and returns
            // without sending a request.
            if (!hostUrl.ToLower().StartsWith("~/applet/localhost/"))
            {
                returnValue = "-ERR 资源路径格式错误 ! 在IE中调用Applet需使用 ~/applet/localhost 路径格式 .";
                return ;
            }

            #region url 重构 ..
			
			hostUrl = hostUrl.Substring("~/applet/localhost/".Length);
			hostUrl = "applet/" + hostUrl;

            // Creating the folder first means the root= value names an existing directory when the
            // request runs.
            string site_root = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).TrimEnd('\\') + "\\lanlaTo";

            if (!System.IO.Directory.Exists(site_root))
            {
                System.IO.Directory.CreateDirectory(site_root);
            }

            hostUrl += (hostUrl.IndexOf('?') < 0 ? "?" : "&") + "root=" + site_root;

			#endregion


            string verb = e.Argument.ToString();

            try
            {

                IUriResource uri = URI.Instance(hostUrl);
                uri.Form = formData;

                // Verbs match case-insensitively; an unrecognised verb sends nothing, yet Content
                // is still read into returnValue.
                if (verb.Equals("Get", StringComparison.OrdinalIgnoreCase)) uri.Get();
                else if (verb.Equals ("Post", StringComparison.OrdinalIgnoreCase)) uri.Post();
                else if (verb.Equals("Put", StringComparison.OrdinalIgnoreCase)) uri.Put();
                else if (verb.Equals("Delete", StringComparison.OrdinalIgnoreCase)) uri.Delete();

                returnValue = uri.Content;
                
            }
            catch (Exception E)
            {
                // Failures become an -ERR string here instead of propagating, so
                // RunWorkerCompleted sees no Error for them.
                returnValue = string.Format ("-ERR {0}" , URIException.DetailMessage(E));
            } 
        }

        #endregion

        public string Version {
            get { return "4.0.3712.3"; }
            // Writes are ignored, so the version is read-only in effect.
            set { }
        }

        public string RuntimelibraryRoot {
            get {
                try
                {
                    // A missing key or Root value makes the dereference throw into the catch,
                    // which falls back to a folder under Program Files; trailing backslashes are
                    // trimmed so callers can append \name.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\lanlaTo Runtime Library"))
                    {
                        object o = key.GetValue("Root");
                        return o.ToString().TrimEnd('\\');
                    }
                }
                catch
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).TrimEnd('\\') + "\\lanlaTo Runtime Library";
                } 
            }
            set {}
        }

        public void SetData(string url, string formdataString)
        {
            hostUrl = url;
            ClearSentFormData();

            // Parsed like a query string: a=1&b=x%20y adds a=1 and b="x y"; pieces without exactly
            // one '=', such as c or d=e=f, are skipped, and names are not URL-decoded.
            if ((formdataString != null) && (formdataString.Length > 0))
            {
                string[] vars = formdataString.Split('&');
                foreach (string var in vars)
                {
                    string[] pair = var.Split('=');
                    if (pair.Length == 2)
                        formData.Add(pair[0], HttpUtility.UrlDecode(pair[1]));
                }
            }
        }

        /// <summary>
        /// Adds the value as given, without decoding; repeated calls accumulate fields until a
        /// request is sent.
        /// </summary>
        public void SetForm(string name, string value)
        {
            ClearSentFormData();
            formData.Add(name, value);
        }

        /// <summary>
        /// 已发送的表单数据不再随下一个请求发送
        /// </summary>
        void ClearSentFormData()
        {
            if (formDataSent)
            {
                formData = new UriResourceNameValueCollection();
                formDataSent = false;
            }
        }
        
        public void InvokeHttpVerb(string verb)
        {
            // A call while a request is running is ignored, so that request's result is the one
            // delivered.
            if (this.backgroundWorker1.IsBusy) return;
            formDataSent = true;
            returnValue=string.Empty;
            // Raised synchronously on the caller's thread before the worker starts.
            if (OnDownloadStart != null) OnDownloadStart();
            this.backgroundWorker1.RunWorkerAsync(verb);
        }

        public string ReturnValue
        {
            get { return returnValue; }
            set { returnValue = value; }
        }
        public string IsAdministrator()
        {
            string version;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
            {
                version = key.GetValue("CurrentVersion").ToString();
            }
            // Only the first character is read: CurrentVersion 6.1 gives 6, so the role check
            // runs, while 5.1 gives 5 and the method returns "1" without checking.
            int major = int.Parse(version.Substring(0, 1));

            if (major > 5)
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal principal = new WindowsPrincipal(identity);
                    return principal.IsInRole(WindowsBuiltInRole.Administrator) ? "1" : "0";
                }
            }
            else
            {
                return "1";
            }
        }



        #region IObjectSafety 成员

        // 控件不标记为对不受信任的调用者与数据安全: IE 只在允许未标记控件的区域 (如受信任的站点) 让页面脚本驱动它
        public void GetInterfaceSafetyOptions(int riid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            pdwSupportedOptions = 0;
            pdwEnabledOptions = 0;
        }

        /// <summary>
        /// Requests that only clear options (no enabled bits inside the mask) succeed; any request
        /// to enable an option fails.
        /// </summary>
        public void SetInterfaceSafetyOptions(int riid, int dwOptionsSetMask, int dwEnabledOptions)
        {
            // E_FAIL: 不支持所要求的安全选项
            if ((dwOptionsSetMask & dwEnabledOptions) != 0) throw new COMException("不支持的安全选项", unchecked((int)0x80004005));
        }

        #endregion



    }

    

	/// <summary>
	/// IDispatch-only, so script calls members by name; with ClassInterfaceType.None on
	/// IEExtension, this first implemented interface is the default one script sees.
	/// </summary>
	[//接口类型、接口GUID、可见性
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch),	
	Guid("283CAE4D-6394-4567-A72E-01677F81ED8A"),
	ComVisible(true)]
	public interface IExtension
	{
        //扩展版本
        string Version { get; set; }

        //运行时库根目入 (负责加载扩展组件所依据的.应不可写)
        string RuntimelibraryRoot { get; set; }

        //向扩展传递URL与表单数据
        void SetData(string url, string formdataString);


        void SetForm(string name, string value);
        //执行Web
        void InvokeHttpVerb(string verb);
        string ReturnValue { get; set; }

        string IsAdministrator();
	}

    
    [//接口、接口类型、接口GUID、可见性
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),	
    Guid("1767A9DC-82A5-4ca0-8467-E4BA66D18F0B"),
    ComVisible(true)]
    public interface IExtsEvent
    {
        /// <summary>
        /// The dispatch ids are fixed so script handlers bound through the source interface keep
        /// working; the method names must match IEExtension's events for COM interop to raise them.
        /// </summary>
        [System.Runtime.InteropServices.DispId(769)]
        void OnDownloadStart();
        [System.Runtime.InteropServices.DispId(770)]
        void OnDownloadEnd();
    }
    

    /// <summary>
    /// IUnknown-based, so method order must match the native interface's vtable layout, and the
    /// Guid is how the browser queries for it.
    /// </summary>
    [Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety
    {
        void GetInterfaceSafetyOptions(int riid, out int pdwSupportedOptions, out int pdwEnabledOptions);
        void SetInterfaceSafetyOptions(int riid, int dwOptionsSetMask, int dwEnabledOptions);
    }
}
