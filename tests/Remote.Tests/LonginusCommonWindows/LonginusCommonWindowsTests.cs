using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Xml;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.Components;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Applications;
using Dralevio.Longinus.Common.JobSystem;
using Xunit;

namespace LonginusCommonWindows
{
    public class LonginusCommonWindowsTests
    {
        static k_JobInfo Job(string id, string method, TimeSpan timeout) =>
            new k_JobInfo(new k_JobPacket { Job = new k_Job { Id = id, Method = method }, Timeout = timeout });

        [Fact] // jobs, sent jobs and responses on an in-memory blackboard; handlers by method prefix
        public void JobPoolMatchesResponsesToJobs()
        {
            var manager = new k_BlackboardManager();
            var pool = new k_BlackboardJobPool(manager, "Jobs.");
            var received = new List<string>();
            var answered = new List<string>();
            pool.RegisterJobHandler("App.", j => received.Add(j.Id));
            pool.RegisterResponseHandler("App.", (j, r) => answered.Add(r.Id));
            Assert.Throws<ArgumentException>(() => pool.RegisterJobHandler("App.X", j => { }));

            pool.AddJobInfo(Job("1", "App.Run", TimeSpan.FromMinutes(5)), TimeSpan.FromMinutes(10));
            pool.AddJobInfo(Job("22", "Other.Run", TimeSpan.FromMinutes(5)), TimeSpan.FromMinutes(10));
            Assert.Throws<ArgumentException>(() => pool.AddJobInfo(Job("1", "App.Run", TimeSpan.FromMinutes(5)), TimeSpan.FromMinutes(10)));
            Assert.Equal(new[] { "1" }, received);
            Assert.Equal(2, pool.GetJobInfos(null, e_JobStateSelection.NotSent).Count);

            Assert.True(pool.MarkAsSent("22"));
            Assert.Equal("22", Assert.Single(pool.GetJobInfos(null, e_JobStateSelection.Sent)).Job.Id);
            pool.AddResponse(new k_Response { Id = "22", Result = new Dictionary<string, string> { { "ok", "1" } } });
            pool.AddResponse(new k_Response { Id = "1", Result = new Dictionary<string, string>() });
            Assert.Equal(new[] { "1" }, answered);
            Assert.Equal(2, pool.GetJobInfoResponses(null, e_JobStateSelection.ResponseAvailable).Count);
            Assert.Equal("1", Assert.Single(pool.GetResponses("App.")).Id);
            Assert.Throws<ArgumentOutOfRangeException>(() => pool.AddResponse(new k_Response { Id = "none" }));

            Assert.True(pool.RemoveJob("1"));
            Assert.Null(pool.GetJobInfo("1"));
            Assert.True(manager.Get("Jobs.").TryGetValue<int>("Version", out var version) && version == 1);
        }

        [Fact] // a job past its timeout answers with the pool's error; a newer pool version is refused
        public void JobPastTimeoutGetsErrorResponse()
        {
            var manager = new k_BlackboardManager();
            var pool = new k_BlackboardJobPool(manager, "Jobs.");
            pool.AddJobInfo(Job("t", "App.Run", TimeSpan.FromSeconds(-1)), TimeSpan.FromMinutes(1));
            Assert.Equal(-31099, pool.GetResponse("t").Error.Code);

            manager.Get("New.").SetValue("Version", 2);
            Assert.ThrowsAny<Exception>(() => new k_BlackboardJobPool(manager, "New."));
        }

        [Fact]
        public void MergeAppliesXmlDiff()
        {
            var output = new XmlDocument();
            output.LoadXml("<Config mode='a'><A>old</A><B/><B/></Config>");
            var diff = new XmlDocument();
            diff.LoadXml("<Diff><set xpath='/Config/A' value='new'/><remove xpath='/Config/B'/>" +
                "<appendTextNode xpath='/Config/@mode' value='b'/><set xpath='/Config/@user' value='kiosk'/></Diff>");
            ConfigurationHelper.Merge(output, diff);
            Assert.Equal("<Config mode=\"ab\" user=\"kiosk\"><A>new</A></Config>", output.OuterXml);
        }

        [Fact] // appendTextNode on an element appends to its text
        public void MergeAppendsToAnElementsText()
        {
            var output = new XmlDocument();
            output.LoadXml("<Config><Path>C:\\Kiosk</Path></Config>");
            var diff = new XmlDocument();
            diff.LoadXml("<Diff><appendTextNode xpath='/Config/Path' value=';D:\\Apps'/></Diff>");
            ConfigurationHelper.Merge(output, diff);
            Assert.Equal("<Config><Path>C:\\Kiosk;D:\\Apps</Path></Config>", output.OuterXml);
        }

        [Fact] // created by type name as the component loader does
        public void TrustAllComponentAcceptsCertificatesUntilDisposed()
        {
            var type = Type.GetType("TrustAllCertificatesComponent, Dralevio.Longinus.Common.Windows", true);
            var component = (IComponent)Activator.CreateInstance(type);
            component.Initialize(null, null);
            try
            {
                Assert.True(ServicePointManager.ServerCertificateValidationCallback(this, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
                Assert.ThrowsAny<Exception>(() => ((IComponent)Activator.CreateInstance(type)).Initialize(null, null));
            }
            finally
            {
                ((IDisposable)component).Dispose();
            }
            Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
        }
    }
}
