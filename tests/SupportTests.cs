/*
 * Tests ParallelThreads, URISecurity encryption and ticket checks, and interceptor rules loaded
 * from XML. CountingInterceptor records each hook it receives in the static Calls list, cancels
 * every Preinvoke and reports every exception as handled. Calls is never cleared, so the exact
 * list at the end assumes that no other test triggers this interceptor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using WelroRa.URIResource;
using Xunit;

namespace Tests
{
    public class CountingInterceptor : URIResourceInterceptor
    {
        public static List<string> Calls = new List<string>();

        public override void Preinvoke(IUriResource res, ref bool cancelInvoke) { Calls.Add("pre"); cancelInvoke = true; }
        public override void Postinvoke(IUriResource res) { Calls.Add("post"); }
        public override bool Exceptionhandler(IUriResource res, Exception ex) { Calls.Add("ex " + ex.Message); return true; }
    }

    public class SupportTests
    {
        [Fact]
        public void ParallelThreadsRunEveryItem()
        {
            // Three threads over ten items, with results expected in item order.
            List<int> items = Enumerable.Range(0, 10).ToList();
            ParallelThreads<int, int> each = new ParallelThreads<int, int>(3);
            each.runAllItemThreads(items, i => i * 2);
            each.waitforAllThreadsExit();
            Assert.Equal(items.Select(i => i * 2), each.RetrieveParallelThreadResult());

            ParallelThreads<int, int> ranges = new ParallelThreads<int, int>(4);
            // Each thread gets a [start, end) range, and the partial sums must add up to 45.
            ranges.runAllListThreads(items, (s, e) => items.GetRange(s, e - s).Sum());
            ranges.waitforAllThreadsExit();
            Assert.Equal(items.Sum(), ranges.RetrieveParallelThreadResult().Sum());

            ParallelThreads<int, int> few = new ParallelThreads<int, int>(4);
            // Two items with four threads are expected to run on a single thread.
            few.runAllItemThreads(new List<int> { 1, 2 }, i => Thread.CurrentThread.ManagedThreadId);
            few.waitforAllThreadsExit();
            Assert.Single(few.RetrieveParallelThreadResult().Distinct());
        }

        [Fact]
        public void ParallelThreadsObserverCancels()
        {
            List<long> progress = new List<long>();
            ParallelThreads<int, int> slow = new ParallelThreads<int, int>(1);
            // The cancel test returns true, so the observer is expected to report once, and the
            // run to stop before all 20 items (each sleeps 250 ms) are done.
            slow.addItemThreadObserver(count => progress.Add(count), () => true);
            slow.runAllItemThreads(Enumerable.Range(0, 20).ToList(), i => { Thread.Sleep(250); return i; });
            slow.waitforAllThreadsExit();
            Assert.Single(progress);
            Assert.Equal(progress[0], slow.RetrieveParallelThreadResult().Count);
            Assert.True(progress[0] < 20);
        }

        [Fact]
        public void URISecurityEncryptDecryptAndTicket()
        {
            URISecurity security = new URISecurity();
            // Key and IV are given as Base64 of 32 and 16 bytes.
            security.Key = Convert.ToBase64String(Enumerable.Range(1, 32).Select(i => (byte)i).ToArray());
            security.IV = Convert.ToBase64String(Enumerable.Range(1, 16).Select(i => (byte)i).ToArray());
            byte[] data = { 5, 4, 3, 2, 1, 0 };
            byte[] secret = security.Encrypt(data);
            // Only the first data.Length bytes are compared, since the encrypted output may be
            // longer.
            Assert.NotEqual(data, secret.Take(data.Length));
            Assert.Equal(data, security.Decrypt(secret));
            Assert.False(security.Authenticated);
            Assert.True(new TicketSecurity { ID = "7" }.Authenticated);
        }

        [Fact]
        public void InterceptorRunsWhereRulesMatch()
        {
            string file = Path.GetTempFileName();
            // The Buy rule lists two points, Sell lists only "Other", and the Object block applies
            // "*" with the Preinovke point, spelled as the code reads it.
            File.WriteAllText(file, "<Interceptors><Interceptor Type=\"Tests.CountingInterceptor,Tests\"><IUriResource Type=\"Tests.Res._Shop\">"
                + "<Method Name=\"Buy\" Point=\"Preinovke,Postinvoke\" /><Method Name=\"Sell\" Point=\"Other\" /><Object><Method Name=\"*\" Point=\"Preinovke\" /></Object>"
                + "</IUriResource></Interceptor></Interceptors>");
            URIResourceInterceptor.SetInterceptorXml(file);
            File.Delete(file);
            XmlNode config = URIResourceInterceptor.LoadConfig(typeof(Tests.Res._Shop).FullName);
            Assert.Null(URIResourceInterceptor.LoadConfig("Tests.Res.Other"));

            Tests.Res._Shop res = new Tests.Res._Shop();
            bool cancel = false;
            // The test expects no cancel for Sell; "buy" in lower case does cancel, so method
            // names are matched without regard to case.
            URIResourceInterceptor.PreInvoke(config, res, "Sell", ref cancel);
            Assert.False(cancel);
            URIResourceInterceptor.PreInvoke(config, res, "buy", ref cancel);
            Assert.True(cancel);
            URIResourceInterceptor.PostInvoke(config, res, "Buy");
            URIResourceInterceptor.PostInvoke(config, res, "Sell");
            Assert.True(URIResourceInterceptor.ExceptionHandler(config, res, new Exception("boom")));

            // Once Path holds a value, the test expects Sell's Preinvoke to be recorded and Buy's
            // Postinvoke not to be, which makes "pre" the last entry.
            res.Path.Assign(new[] { Guid.NewGuid().ToString() });
            URIResourceInterceptor.PreInvoke(config, res, "Sell", ref cancel);
            URIResourceInterceptor.PostInvoke(config, res, "Buy");
            Assert.Equal(new[] { "pre", "post", "ex boom", "pre" }, CountingInterceptor.Calls);
        }
    }
}
