using System.Threading;
using System.Threading.Tasks;
using GarmeVan.SiteRemote;
using Xunit;
using Reasons = GarmeVan.SiteRemote.RemoteServerDomainChecker.HostInformationResult.InvalidHostReasons;

namespace GarmeVan.Tests.SiteRemote
{
    public class RemoteServerDomainCheckerTests
    {
        private static (int, string) Answer(string target)
        {
            switch (target)
            {
                case "/server/iswebserver": return (401, "");
                case "/server/networksettings/hostname":
                    return (200, "{\"domainIdentifier\":\"contoso\",\"isHostValid\":true,\"domainAuthentication\":\"ExternalProvider\",\"host\":\"localhost\"}");
                case "/server/auth/GetDomainInfo?domain=contoso": return (200, "{\"domain\":{\"identifier\":\"contoso\"}}");
                default: return (404, "");
            }
        }

        [Fact]
        public async Task HostInformation_FindsTheExternalProvider_WhenCertificateErrorsAreIgnored()
        {
            using var server = new ManagementServer(Answer);

            var result = await RemoteServerDomainChecker.RequestHostInformation("localhost", server.Port, true, CancellationToken.None);

            Assert.Equal(Reasons.None, result.InvalidHostReason);
            Assert.True(result.IsEntraId);
        }

        [Fact]
        public async Task HostInformation_ASelfSignedCertificateIsRefused_WhenValidated()
        {
            using var server = new ManagementServer(Answer);

            var result = await RemoteServerDomainChecker.RequestHostInformation("localhost", server.Port, false, CancellationToken.None);

            Assert.Equal(Reasons.CertificateError, result.InvalidHostReason);
        }

        [Fact]
        public async Task HostInformation_AHostThatIsNotValidIsIncompatible()
        {
            using var server = new ManagementServer(t => t == "/server/networksettings/hostname"
                ? (200, "{\"isHostValid\":false,\"host\":\"localhost\"}") : (200, ""));

            var result = await RemoteServerDomainChecker.RequestHostInformation("localhost", server.Port, true, CancellationToken.None);

            Assert.Equal(Reasons.Incompatible, result.InvalidHostReason);
        }
    }
}
