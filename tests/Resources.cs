/*
 * Declares the resource types that the tests route to, plus TicketSecurity, which lets a test
 * choose the ticket values that URISecurity reports. Types with a leading underscore answer
 * without a role, the "admin_" variant is picked under RS "admin", and View, PS and RS attributes
 * set the views and access. Parallel runs are disabled because the tests swap the security
 * registered in IoC and write static fields such as Job.Received and CountingInterceptor.Calls.
 */
using System;
using WelroRa.URIResource;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Res
{
    /// <summary>
    /// The view named "default" is the one a call with no action gets.
    /// </summary>
    [View("default", "shop.aspx")]
    [View("list", "list.aspx")]
    public class _Shop : URIResource
    {
        public void Buy() { Msg("buy " + Query["q"]); }
        /// <summary>
        /// The "_Get" suffix marks the action used for Get, while Buy serves Post.
        /// </summary>
        public void Buy_Get() { Msg("get buy"); }
        [PS("admin")] public void Close() { Msg("closed"); }
        /// <summary>
        /// Private, so no call should reach it.
        /// </summary>
        void Hidden() { Msg("hidden"); }
        public void Download() { File(Query["f"]); }

        public class Item : URIResource
        {
            public void Show() { Msg("item show"); }
        }
    }

    public class admin_Shop : URIResource
    {
        public void Buy() { Msg("admin buy"); }
    }

    [RS("boss")]
    public class _Vault : URIResource
    {
        public override void Post() { Msg("vault"); }
    }

    /// <summary>Reached only by a trusted UD call.</summary>
    public class Account : URIResource
    {
        public void Load()
        {
            // The document is changed in place and then returned through Msg.
            JsonData doc = RequestDocument;
            doc["seen"] = 1;
            File("copy.bin", RequestFile.FileContent);
            Msg(doc);
        }

        public void Deny() { Err(401, "denied"); }
    }

    public class Job : URIResource
    {
        public static string Received = string.Empty;

        /// <summary>
        /// Keeps the posted document as JSON text for BatchRunsTypeWithDocument to read.
        /// </summary>
        public override void Post() { Received = RequestDocument.ToJson(); }
    }

    public class _applet : URIResource
    {
        public void Echo() { Msg(string.Format("a={0} x={1}", Form["a"], Query["x"])); }
    }
}

namespace Tests
{
    /// <summary>A user ticket whose PS, RS and ID the test sets.</summary>
    public class TicketSecurity : URISecurity
    {
        /// <summary>
        /// Fields left empty mean no roles and no ID; SupportTests expects Authenticated to be true
        /// once ID is set.
        /// </summary>
        public string PS = string.Empty, RS = string.Empty, ID = string.Empty;

        public override string getUserticketKeyValue(string key)
        {
            // Any key other than PS, RS or ID reads as empty.
            return key == "PS" ? PS : key == "RS" ? RS : key == "ID" ? ID : string.Empty;
        }

        /// <summary>Adds the ticket that UD adds, so the form may name rpc_point and ipc_point.</summary>
        public static URI Trusted(URI uri)
        {
            UDTicket ticket = new UDTicket();
            uri.Form.Add("_syvivia_codeiscalledfrom_csharp_ID", ticket.ID);
            uri.Form.Add("_syvivia_codeiscalledfrom_csharp_Signature", ticket.Signature);
            return uri;
        }

        /// <summary>Registers this security for the call, then puts a plain one back.</summary>
        public void During(Action call)
        {
            // The finally block puts a plain URISecurity back even when an assertion fails.
            IoC.Register<URISecurity>(this);
            try { call(); }
            finally { IoC.Register<URISecurity>(new URISecurity()); }
        }
    }
}
