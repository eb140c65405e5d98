using System;
using System.Threading;
using _netApplet_Runtime_Library;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class IEExtensionTests
    {
        static string Invoke(string url, string form, string verb, out bool started)
        {
            IEExtension extension = new IEExtension();
            ManualResetEvent done = new ManualResetEvent(false);
            bool startRaised = false;
            extension.OnDownloadStart += () => startRaised = true;
            extension.OnDownloadEnd += () => done.Set();
            extension.SetData(url, form);
            extension.InvokeHttpVerb(verb);
            Assert.True(done.WaitOne(10000));
            started = startRaised;
            return extension.ReturnValue;
        }

        [Fact]
        public void IEExtensionCallsAppletResource()
        {
            new TicketSecurity { DefaultAssembly = "Tests", DefaultNameSpace = "Tests.Res" }.During(() =>
            {
                bool started;
                Assert.Equal("+OK a=1 x=1", Invoke("~/applet/localhost/Echo?x=1", "a=1&b=2", "Post", out started));
                Assert.True(started);
                Assert.Equal("+OK a=2 x=", Invoke("~/applet/localhost/Echo", "a=2", "Post", out started));
                Assert.StartsWith("-ERR 资源路径格式错误 !", Invoke("/other/Echo", "a=1", "Post", out started));
            });
        }

        [Fact]
        public void IEExtensionFacts()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
            {
                if (key.GetValue("CurrentVersion") == null) key.SetValue("CurrentVersion", "6.1");
            }
            IEExtension extension = new IEExtension();
            Assert.Equal(Environment.UserName == "root" ? "1" : "0", extension.IsAdministrator());
            if (Registry.LocalMachine.OpenSubKey("SOFTWARE\\lanlaTo Runtime Library") == null)
                Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\lanlaTo Runtime Library", extension.RuntimelibraryRoot);
            int supported, enabled;
            ((IObjectSafety)extension).GetInterfacceSafyOptions(0, out supported, out enabled);
            Assert.Equal(1, supported);
            Assert.Equal(2, enabled);
        }
    }
}
