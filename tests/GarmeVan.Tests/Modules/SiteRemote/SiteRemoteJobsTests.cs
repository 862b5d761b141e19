using System;
using System.Linq;
using System.Threading;
using DryIoc;
using GarmeVan.Modules.SiteRemote;
using GarmeVan.Remote.Client.Grpc.ApplicationJobs;
using GarmeVan.SiteRemote;
using GarmeVan.Tests.SiteRemote;
using Xunit;

namespace GarmeVan.Tests.Modules.SiteRemote
{
    public class SiteRemoteJobsTests
    {
        [Fact]
        public void KioskJobWithoutRunner_IsAnsweredWithItsMethodName()
        {
            using var api = new LocalApi((m, p) => p == "/Jobs/KIOSK_"
                ? (200, "{\"jobs\":[{\"id\":\"9\",\"method\":\"KIOSK_FOO\",\"parameters\":{}}]}")
                : (200, "{\"jobs\":[]}"));
            using var host = new ModulesHost();
            host.Container.RegisterInstance(host.Container);
            host.Container.RegisterInstance<IRemoteClientPortResolver>(api);

            using (host.Container.New<SiteRemoteJobHandler>())
            {
                for (var i = 0; i < 100 && !Posted(api); i++)
                    Thread.Sleep(100);
            }

            var index = api.Requests.FindIndex(r => r.StartsWith("POST /Jobs/SetResponse "));
            Assert.True(index >= 0, string.Join("\n", api.Requests));
            var response = SetJobResponseRequest.Parser.ParseJson(api.Body(index)).Response;
            Assert.Equal("9", response.Id);
            Assert.Contains("FOO", response.Error.Message);
        }

        private static bool Posted(LocalApi api)
        {
            lock (api.Requests)
                return api.Requests.Any(r => r.StartsWith("POST /Jobs/SetResponse "));
        }
    }
}
