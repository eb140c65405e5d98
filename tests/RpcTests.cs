using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using WelroRa.URIResource;
using Xunit;

namespace Tests
{
    public class RpcTests
    {
        /// <summary>
        /// Static initializers run in the order written, so port is known before site starts on it.
        /// </summary>
        static readonly int port = FreePort();
        static readonly HttpListener site = RpcPoint.RpcPoint.Start(string.Format("http://127.0.0.1:{0}/", port));

        static int FreePort()
        {
            // Binding port 0 lets the OS choose a free port; the probe is stopped so the port can
            // be used again.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int free = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return free;
        }

        static URI Post(string location, string formKey, string formValue, bool trusted = false)
        {
            URI uri = trusted ? TicketSecurity.Trusted(URI.Instance(location)) : URI.Instance(location);
            uri.Form.Add(formKey, formValue);
            uri.Post();
            return uri;
        }

        [Fact]
        public void RpcSendsFormAndFile()
        {
            // rpcsite maps to host plus "/app", so "Type/Action" arrives as "/app/Type/Action"
            // with query and form intact.
            URIMap.Instance.Add("rpcsite", string.Format("127.0.0.1:{0}/app", port));
            URI uri = Post("rpc/rpcsite/Type/Action?x=1", "a", "1");
            Assert.Equal("+OK {\"method\":\"POST\",\"path\":\"/app/Type/Action\",\"query\":{\"x\":\"1\"},\"form\":{\"a\":\"1\"}}", uri.Content);

            URI put = URI.Instance("agent/rpcsite/Type/Action");
            put.Put();
            // The put verb is expected to travel as query "httpmethod=put".
            Assert.Contains("\"query\":{\"httpmethod\":\"put\"}", put.Content);

            // rpc_point is honoured only with the trusted ticket; the same form without it gets
            // not found.
            Assert.Contains("\"path\":\"/other/T/A\"", Post("rpc/nomap/T/A", "rpc_point", string.Format("127.0.0.1:{0}/other", port), true).Content);
            Assert.StartsWith("-ERR rpc_point Not Found", Post("rpc/nomap/T/A", "rpc_point", string.Format("127.0.0.1:{0}/other", port)).Content);
            // The escaped query must arrive decoded as "a&b c".
            Assert.Contains("\"query\":{\"y\":\"a&b c\"}", Post("rpc/rpcsite/T/A?y=a%26b%20c", "a", "1").Content);
            Assert.Contains("\"path\":\"/full/p\",\"query\":{\"y\":\"2\"}", Post(string.Format("http://127.0.0.1:{0}/full/p?y=2", port), "a", "1").Content);

            // With a request file, the post goes as multipart, and the site sends the file back in
            // a "text/multistream" reply; only "a" shows up in the form.
            URI upload = URI.Instance("rpc/rpcsite/Type/Upload");
            upload.Form.Add("a", "1");
            upload.RequestFile.FileContent = new byte[] { 0, 1, 2, 255 };
            upload.Post();
            Assert.Equal("+OK {\"method\":\"POST\",\"path\":\"/app/Type/Upload\",\"query\":{},\"form\":{\"a\":\"1\"}}", upload.Content);
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, upload.ResponseFile.FileContent);
        }

        [Fact]
        public void RpcErrors()
        {
            Assert.StartsWith("-ERR rpc_point Not Found", Post("rpc/unmapped/T/A", "a", "1").Content);
            // Nothing listens on a freshly probed port, so the call is expected to fail with "-ERR
            // ".
            Assert.StartsWith("-ERR ", Post("rpc/x/T/A", "rpc_point", string.Format("127.0.0.1:{0}/app", FreePort()), true).Content);
        }

        [Fact]
        public void UDDirectHttpCall()
        {
            // With BPReturnValueParser(false), Content is expected to be the whole reply text, the
            // same as Bytes read as UTF-8.
            UD get = UD.Instance().BPReturnValueParser(false).Setmethod("get").P(string.Format("127.0.0.1:{0}/x?k=v", port));
            Assert.Equal("+OK {\"method\":\"GET\",\"path\":\"/x\",\"query\":{\"k\":\"v\"},\"form\":{}}", get.Content);
            Assert.Equal(get.Content, Encoding.UTF8.GetString(get.Bytes));

            UD head = UD.Instance().BPReturnValueParser(false).Setmethod("head").P(string.Format("127.0.0.1:{0}/x", port));
            // The site sends no body for HEAD, so Content is expected to hold the header text.
            Assert.Contains("Content-Type: text/plain", head.Content);

            string dead = string.Format("127.0.0.1:{0}/x", FreePort());
            // Without E, a failed connection throws; with E, the handler gets a non-empty message.
            Assert.Throws<Exception>(() => UD.Instance().BPReturnValueParser(false).P(dead));
            string error = null;
            UD.Instance().BPReturnValueParser(false).E(ud => error = ud.Content).P(dead);
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
