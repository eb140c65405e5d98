/*
 * Drives IEExtension the way a page script would: SetData gives the URL and form, InvokeHttpVerb
 * starts the call, and the result is read from ReturnValue once OnDownloadEnd has fired. Invoke
 * turns that event into a blocking wait. The first test checks routing and errors for "~/applet/"
 * URLs, and the second checks the registry-backed facts and the IObjectSafety answers.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using _netApplet_Runtime_Library;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class IEExtensionTests
    {
        static string Invoke(IEExtension extension, string url, string form, string verb)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            // The handler only sets the event; the test thread does the waiting.
            ExtsEventHandler end = () => done.Set();
            extension.OnDownloadEnd += end;
            extension.SetData(url, form);
            extension.InvokeHttpVerb(verb);
            // A call that never ends fails after 10 seconds instead of hanging the run.
            Assert.True(done.WaitOne(10000));
            // Removing the handler stops a later call on the same extension from setting this
            // call's finished event.
            extension.OnDownloadEnd -= end;
            return extension.ReturnValue;
        }

        [Fact]
        public void IEExtensionCallsAppletResource()
        {
            // Default assembly and namespace come from the ticket, so "~/applet/localhost/Echo"
            // reaches Tests.Res._applet.Echo, which prints form "a" and query "x".
            new TicketSecurity { DefaultAssembly = "Tests", DefaultNameSpace = "Tests.Res" }.During(() =>
            {
                IEExtension extension = new IEExtension();
                bool started = false;
                extension.OnDownloadStart += () => started = true;
                Assert.Equal("+OK a=1 x=1", Invoke(extension, "~/applet/localhost/Echo?x=1", "a=1&b=2", "Post"));
                Assert.True(started);
                // Without a query, x is expected to print empty.
                Assert.Equal("+OK a=2 x=", Invoke(extension, "~/applet/localhost/Echo", "a=2", "Post"));
                // This URL is not in the "~/applet/" form, so it is expected to give the format
                // error.
                Assert.StartsWith("-ERR 资源路径格式错误 !", Invoke(extension, "/other/Echo", "a=1", "Post"));

                // 站点根目录建不成 (同名文件占着): 错误回到 ReturnValue
                string root = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).TrimEnd('\\') + "\\lanlaTo";
                // Directory.Delete without the recursive flag removes only an empty folder.
                if (Directory.Exists(root)) Directory.Delete(root);
                File.WriteAllText(root, string.Empty);
                try { Assert.StartsWith("-ERR ", Invoke(extension, "~/applet/localhost/Echo", "a=1", "Post")); }
                finally { File.Delete(root); }
            });
        }

        [Fact]
        public void IEExtensionFacts()
        {
            // CurrentVersion is written as "6.1" only when it is absent, and writing under HKLM
            // needs rights to do so.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
            {
                if (key.GetValue("CurrentVersion") == null) key.SetValue("CurrentVersion", "6.1");
            }
            IEExtension extension = new IEExtension();
            // The test expects "1" only when the user name is "root".
            Assert.Equal(Environment.UserName == "root" ? "1" : "0", extension.IsAdministrator());
            // The default root is checked only when the library's own registry key is missing.
            if (Registry.LocalMachine.OpenSubKey("SOFTWARE\\lanlaTo Runtime Library") == null)
                Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\lanlaTo Runtime Library", extension.RuntimelibraryRoot);
            int supported, enabled;
            ((IObjectSafety)extension).GetInterfaceSafetyOptions(0, out supported, out enabled);
            Assert.Equal(0, supported);
            Assert.Equal(0, enabled);
            Assert.Throws<COMException>(() => ((IObjectSafety)extension).SetInterfaceSafetyOptions(0, 1, 1));
        }
    }
}
