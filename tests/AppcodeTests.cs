/*
 * Drives "appcode/", "batch/" and UD calls against the resource types in Tests.Res and checks the
 * Content, ContentType and response file that each call leaves behind. Call builds a URI with
 * assembly "Tests" and namespace "Tests.Res", then sends a Get or a Post. Tests that depend on the
 * user ticket wrap their calls in TicketSecurity.During, so the swapped security holds only for
 * that lambda. UD calls chain their handlers (E for error, S for success) around P, which makes
 * the call.
 */
using System;
using System.IO;
using WelroRa.URIResource;
using Xunit;

namespace Tests
{
    public class AppcodeTests
    {
        static URI Call(string location, string verb)
        {
            URI uri = URI.Instance(location, "Tests", "Tests.Res");
            // Any verb other than exactly "Get" is sent as a Post.
            if (verb == "Get") uri.Get(); else uri.Post();
            return uri;
        }

        [Fact]
        public void AppcodeRunsActionOfUnderscoreType()
        {
            // No role is set here, so _Shop.Buy answers; the test expects "+OK " before the Msg
            // text and the content type "text/message".
            URI uri = Call("appcode/Shop/Buy?q=1", "Post");
            Assert.Equal("+OK buy 1", uri.Content);
            Assert.Equal("text/message", uri.ContentType);
        }

        [Fact]
        public void AppcodeRoutesGetNestedTypesAndViews()
        {
            Assert.Equal("+OK get buy", Call("appcode/Shop/Buy", "Get").Content);
            Assert.Equal("+OK item show", Call("appcode/Shop/Item/Show", "Post").Content);
            // With no action segment, the test expects the View named "default" on _Shop
            // (shop.aspx), typed "text/html-aspx"; "list" picks the second View.
            URI view = Call("appcode/Shop", "Get");
            Assert.Equal("text/html-aspx", view.ContentType);
            Assert.Equal("shop.aspx", view.Content);
            Assert.Equal("list.aspx", Call("appcode/Shop/list", "Get").Content);
            // Each Call builds a new URI, so the two asserts check two separate calls that both
            // name a type that does not exist.
            Assert.StartsWith("-ERR ", Call("appcode/Nope/Buy", "Post").Content);
            Assert.EndsWith("Not Found", Call("appcode/Nope/Buy", "Post").Content);
        }

        [Fact]
        public void AppcodeFileReadsFileOpenElsewhere()
        {
            // The file is held open for reading while Download reads it, so that read must share
            // access; the test expects both the bytes and the bare file name.
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 1, 2 });
            using (File.OpenRead(file))
            {
                URI uri = Call("appcode/Shop/Download?f=" + file, "Post");
                Assert.Equal(new byte[] { 1, 2 }, uri.ResponseFile.FileContent);
                Assert.Equal(Path.GetFileName(file), uri.ResponseFile.FileName);
            }
            File.Delete(file);
        }

        [Fact]
        public void AppcodeChecksPSAndRS()
        {
            // Close carries PS("admin"), and the plain security has an empty PS, so the call is
            // refused.
            Assert.Equal("-ERR Close No Allow Execution", Call("appcode/Shop/Close", "Post").Content);
            // _Vault needs RS "boss", and without it the test expects the type to be reported as
            // not found rather than refused.
            Assert.EndsWith("Not Found", Call("appcode/Vault", "Post").Content);
            new TicketSecurity { PS = "superadmin" }.During(() => Assert.Equal("-ERR Close No Allow Execution", Call("appcode/Shop/Close", "Post").Content));
            // Hidden is private, so the test expects an error.
            Assert.StartsWith("-ERR ", Call("appcode/Shop/Hidden", "Post").Content);
            new TicketSecurity { PS = "user,admin" }.During(() => Assert.Equal("+OK closed", Call("appcode/Shop/Close", "Post").Content));
            // With RS "admin", Buy is expected to route to admin_Shop instead of _Shop.
            new TicketSecurity { RS = "admin" }.During(() => Assert.Equal("+OK admin buy", Call("appcode/Shop/Buy", "Post").Content));
            new TicketSecurity { RS = "boss" }.During(() => Assert.Equal("+OK vault", Call("appcode/Vault", "Post").Content));
        }

        [Fact]
        public void UDReachesPlainTypeThroughTicket()
        {
            JsonData seen = null;
            byte[] bytes = null;
            // The E handler throws, so any error fails the test; S copies the returned document
            // and bytes out for the asserts below.
            UD.Instance("{\"name\":\"li\"}").Setbytes(new byte[] { 4, 2 }).E(ud => { throw new Exception(ud.Content); })
                .P("Account/Load", "Tests", "Tests.Res").S(ud => { seen = ud.Document; bytes = ud.Bytes; });
            // Account.Load adds "seen":1 to the posted document and returns it, and it sends the
            // posted bytes back as a file.
            Assert.Equal("{\"name\":\"li\",\"seen\":1}", seen.ToJson());
            Assert.Equal(new byte[] { 4, 2 }, bytes);
        }

        [Fact]
        public void UDErrorsAndForgedTicket()
        {
            JsonData error = null;
            // Deny calls Err(401, "denied"), which the test expects as a status/message document
            // in E; S throws so that a success would fail the test.
            UD.Instance().E(ud => error = ud.Document).P("Account/Deny", "Tests", "Tests.Res").S(ud => { throw new Exception("no success"); });
            Assert.Equal("{\"status\":401,\"message\":\"denied\"}", error.ToJson());
            // With no E handler, the same error is expected to surface as an exception from P.
            Assert.Throws<Exception>(() => UD.Instance().P("Account/Deny", "Tests", "Tests.Res"));
            Assert.Throws<Exception>(() => UD.Instance().Setmethod("head").P("Account/Load", "Tests", "Tests.Res"));

            // Built by hand, this form carries a real ticket ID but a signature that was not made
            // for it, and Account/Load must still come back as not found.
            URI forged = URI.Instance("appcode/Account/Load", "Tests", "Tests.Res");
            forged.Form.Add("_syvivia_codeiscalledfrom_csharp", "1");
            forged.Form.Add("_syvivia_codeiscalledfrom_csharp_ID", new UDTicket().ID);
            forged.Form.Add("_syvivia_codeiscalledfrom_csharp_Signature", Convert.ToBase64String(new byte[32]));
            forged.Post();
            Assert.EndsWith("Not Found", forged.Content);
        }

        [Fact]
        public void BatchRunsTypeWithDocument()
        {
            // A batch location names namespace and type as path segments, and "_syvivia_document"
            // becomes the RequestDocument that Job.Post stores.
            URI uri = URI.Instance("batch/Tests/Res/Job");
            uri.Form.Add("_syvivia_document", "{\"n\":5}");
            uri.Post();
            Assert.Equal("{\"n\":5}", Tests.Res.Job.Received);

            URI missing = URI.Instance("batch/Tests/Res/Nope");
            missing.Post();
            Assert.StartsWith("-ERR Tests.Res.Nope Not Found", missing.Content);

            URI refused = URI.Instance("batch/Tests/Res/Account");
            refused.Post();
            // Account does not override Post, so the test expects this exact error text.
            Assert.Equal("-ERR Tests.Res.Account 's method Post() is not implemented.", refused.Content);
        }
    }
}
