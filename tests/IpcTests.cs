/*
 * Runs the Demo applet through "ipc/" locations, naming its DLL in the ipc_point form field. Call
 * adds the trusted ticket first, because the form may name ipc_point only then, and it posts form
 * a=1 with a three-byte request file.
 */
using System.IO;
using WelroRa.URIResource;
using Xunit;

namespace Tests
{
    public class IpcTests
    {
        /// <summary>
        /// The ipc_point value is the full path of the DLL that holds Demo.Applet.Echo.
        /// </summary>
        static readonly string appletDll = typeof(Demo.Applet.Echo).Assembly.Location;

        static URI Call(string location, string ipcPoint)
        {
            URI uri = TicketSecurity.Trusted(URI.Instance(location));
            uri.Form.Add("a", "1");
            uri.Form.Add("ipc_point", ipcPoint);
            uri.RequestFile.FileContent = new byte[] { 7, 8, 9 };
            uri.Post();
            return uri;
        }

        [Fact]
        public void IpcRunsAppletInItsOwnDomain()
        {
            URI uri = Call("ipc/demo/Echo/Hello?x=1", appletDll);
            // The root is expected to be the DLL's folder, and Hello sends the request file back.
            Assert.Equal("+OK a=1 x=1 root=" + Path.GetDirectoryName(appletDll), uri.Content);
            Assert.Equal(new byte[] { 7, 8, 9 }, uri.ResponseFile.FileContent);
            // LoadedRoot stays empty here, so Load is expected to have set it in a separate
            // domain, not in the test's own.
            Assert.Equal(string.Empty, Demo.Applet.syviviaAppletGlobal.LoadedRoot);
            // Query "httpmethod=del" is expected to run the Delete override.
            Assert.Equal("+OK deleted", Call("ipc/demo/Echo/Hello?httpmethod=del", appletDll).Content);
            Assert.StartsWith("-ERR ", Call("ipc/demo/Echo/Secret", appletDll).Content);

            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 3 });
            // The file stays open while the applet reads it.
            using (File.OpenRead(file)) Assert.Equal(new byte[] { 3 }, Call("ipc/demo/Echo/Read?f=" + file, appletDll).ResponseFile.FileContent);
            File.Delete(file);
        }

        [Fact]
        public void IpcErrors()
        {
            Assert.Equal("-ERR File Not Exists", Call("ipc/demo/Echo/Hello", appletDll + ".missing").Content);
            // With no ticket, ipc_point is not honoured, and "unmapped" names no site.
            URI unmapped = URI.Instance("ipc/unmapped/Echo/Hello");
            unmapped.Form.Add("ipc_point", appletDll);
            unmapped.Post();
            Assert.StartsWith("-ERR ipc_point Not Found", unmapped.Content);
        }
    }
}
