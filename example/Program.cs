/*
 * Console host that stands in for the browser. It registers a URISecurity with IoC so later
 * BuildUp calls receive it, and it makes sure a registry value exists. It then drives an
 * IEExtension with the URL, form text and verb taken from the command line, waits for the download
 * to end, and prints the results. _applet.Echo answers with the form and query values it received.
 */
using System;
using System.Threading;
using Microsoft.Win32;
using _netApplet_Runtime_Library;
using WelroRa.URIResource;

namespace Example
{
    /// <summary>
    /// 页面的 Applet 资源: "~/applet/localhost/Echo" 调用 Echo
    /// </summary>
    public class _applet : URIResource
    {
        /// <summary>
        /// 返回收到的表单与查询字符串
        /// </summary>
        public void Echo()
        {
            JsonData doc = new JsonData(JsonType.Object);
            // Form values go in first. A query key with the same name then replaces that value but
            // keeps the form key's position.
            foreach (string key in Form) doc[key] = Form[key];
            foreach (string key in Query) doc[key] = Query[key];
            Msg(doc);
        }
    }

    /// <summary>
    /// 代替 Internet Explorer 与页面: 创建 IEExtension, 传入 url 与表单, 调用并打印结果
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // 部署时的配置: 资源所在的程序集与命名空间
            URISecurity security = new URISecurity();
            security.DefaultAssembly = "Example";
            security.DefaultNameSpace = "Example";
            IoC.Register<URISecurity>(security);

            // Windows 注册表中的系统版本, 由 Mono 的注册表代替
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
            {
                // The value is written only when it is missing, so an existing one is kept.
                if (key.GetValue("CurrentVersion") == null) key.SetValue("CurrentVersion", "6.1");
            }

            IEExtension extension = new IEExtension();
            ManualResetEvent done = new ManualResetEvent(false);
            // The handler is subscribed before the call, so an end raised during InvokeHttpVerb
            // still sets the event; WaitOne blocks until then.
            extension.OnDownloadEnd += () => done.Set();
            // args[0] is required; the form data and the verb default to empty and "Post".
            extension.SetData(args[0], args.Length > 1 ? args[1] : string.Empty);
            extension.InvokeHttpVerb(args.Length > 2 ? args[2] : "Post");
            done.WaitOne();

            Console.WriteLine(extension.ReturnValue);
            Console.WriteLine(extension.Version);
            Console.WriteLine(extension.RuntimelibraryRoot);
            Console.WriteLine(extension.IsAdministrator());
        }
    }
}
