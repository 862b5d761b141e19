using System.Threading.Tasks;
using DryIoc;
using GarmeVan.Modules.Contracts.Cryptography;
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.Modules.Contracts.Storage;
using GarmeVan.SiteRemote;
using GarmeVan.Tests.SiteRemote;
using Xunit;

namespace GarmeVan.Tests.Modules.SiteRemote
{
    public class SiteRemoteTests
    {
        // The facade as the runtime's container builds it, over the 041 services of the remote client's local API
        // (LocalApi on loopback); the management server is its HTTPS stand-in (ManagementServer).
        private static ISiteRemote CreateSiteRemote(ModulesHost host, LocalApi api)
        {
            host.Container.RegisterInstance<IContainer>(host.Container);
            host.Container.RegisterInstance<IClientRegistrationService>(new ClientRegistrationService(api));
            host.Container.RegisterInstance<IBlackboardService>(new BlackboardService(api));
            HostFake<ICryptography>.New(out var cryptography);
            host.Container.RegisterInstance(cryptography);
            host.Container.RegisterInstance<IStorage>(null);
            return host.Module<ISiteRemote, GarmeVan.Modules.SiteRemote.SiteRemote>();
        }

        [Fact]
        public async Task TeamName_IsAskedFromTheServerOnTheMachinesPath()
        {
            string asked = null;
            using var server = new ManagementServer(target =>
            {
                asked = target;
                return target.StartsWith("/SiteRemote/Api/GarmeVan/Machine/GetMachineInfo?") ? (200, "{\"team\":{\"id\":3,\"name\":\"Lobby\"}}") : (404, "{}");
            });
            using var api = new LocalApi((m, p) => m == "GET"
                ? (200, "{\"isRegistered\":true,\"machineGuid\":\"0b6f1c52-52a4-4bd2-8d7c-3b1d5d1f8f2a\",\"registrationTokenBase64\":\"dG9rZW4=\",\"webServicesPort\":" + server.Port
                        + ",\"server\":{\"hostOrIpAddress\":\"localhost\",\"port\":" + server.Port + ",\"validateServerCertificate\":false}}")
                : (404, "{}"));
            using var host = new ModulesHost();

            var teamName = await CreateSiteRemote(host, api).GetTeamNameAsync();

            Assert.Equal("Lobby", teamName);
            Assert.StartsWith("/SiteRemote/Api/GarmeVan/Machine/GetMachineInfo?", asked);
        }

        [Fact]
        public async Task TeamName_OfAnUnregisteredMachineIsNull()
        {
            using var api = new LocalApi((m, p) => (200, "{\"isRegistered\":false}"));
            using var host = new ModulesHost();

            Assert.Null(await CreateSiteRemote(host, api).GetTeamNameAsync());
        }
    }
}
