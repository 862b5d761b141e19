using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.User;
using GarmeVan.Runtime;
using GarmeVan.Tests.Modules;
using Newtonsoft.Json.Linq;
using Xunit;
using Module = GarmeVan.Runtime.Module;

namespace GarmeVan.Tests.Runtime
{
    public class SecurityPatcherUpdaterTests
    {
        /// <summary>The content service answers the file-access configuration only.</summary>
        public class FileAccessContent : HostFake<IContentService>
        {
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.Name == nameof(IContentService.GetConfigurationByName) && (string)args[0] == "settings.file-access.V1"
                    ? new ContentProjectConfiguration { Data = JObject.Parse("{ 'Rows': [ { 'Fields': [ 'C:\\\\kiosk\\\\tool.exe', false, '1' ] } ] }") }
                    : base.Invoke(method, args);
        }

        /// <summary>The content service answers the directory-access configuration only.</summary>
        public class DirAccessContent : HostFake<IContentService>
        {
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.Name == nameof(IContentService.GetConfigurationByName) && (string)args[0] == "settings.dir-access.V1"
                    ? new ContentProjectConfiguration { Data = JObject.Parse("{ 'Rows': [ { 'Fields': [ 'C:\\\\kiosk\\\\data', true, false, false, '1' ] } ] }") }
                    : base.Invoke(method, args);
        }

        /// <summary>Settings that already hold what the content gives (and a display name) are left as they are: no restart.</summary>
        [Fact]
        public async Task SettingsTheContentAlreadyGaveNeedNoRestart()
        {
            HostFake<IGarmeVanServiceSystem>.New(out var system).Answers["get_GarmeVanUserCredentials"] = new UserCredentials("kiosk", "secret");
            var users = HostFake<IGarmeVanServiceUsers>.New(out var usersProxy);
            users.Answers["VerifyCredentials"] = Task.FromResult(new CredentialsVerificationResult { Valid = true });
            var current = new SystemSecuritySettings { Type = SystemSecuritySettingsType.Default, UserDisplayName = "Kiosk" };
            current.DirectoryAccessRights.Add(new DirectoryAccessRight { IsGenerated = true, Path = @"C:\kiosk\data", Read = true, x64 = true });
            users.Answers["GetSystemSecuritySettings"] = Task.FromResult(current);
            using var host = new RuntimeHost(new object[] { system, usersProxy }, new object[] { System.Reflection.DispatchProxy.Create<IContentService, DirAccessContent>() });

            var result = await (Task<UpdateSecuritySettingsResult>)typeof(Module).GetMethod("UpdateSecuritySettings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.Module, null);

            Assert.Equal(UpdateSecuritySettingsResult.NoRestartNeeded, result);
            Assert.DoesNotContain(users.Calls, c => c.Name == "ApplySystemSecuritySettings");
        }

        /// <summary>A content file-access row changes the GarmeVan user's settings: they are applied and the runtime must restart.</summary>
        [Fact]
        public async Task ChangedPoliciesAreAppliedAndNeedARestart()
        {
            var credentials = new UserCredentials("kiosk", "secret");
            HostFake<IGarmeVanServiceSystem>.New(out var system).Answers["get_GarmeVanUserCredentials"] = credentials;
            var users = HostFake<IGarmeVanServiceUsers>.New(out var usersProxy);
            users.Answers["VerifyCredentials"] = Task.FromResult(new CredentialsVerificationResult { Valid = true });
            users.Answers["GetSystemSecuritySettings"] = Task.FromResult(new SystemSecuritySettings());
            users.Answers["ApplySystemSecuritySettings"] = Task.CompletedTask;
            using var host = new RuntimeHost(new object[] { system, usersProxy }, new object[] { System.Reflection.DispatchProxy.Create<IContentService, FileAccessContent>() });

            var result = await (Task<UpdateSecuritySettingsResult>)typeof(Module).GetMethod("UpdateSecuritySettings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.Module, null);

            Assert.Equal(UpdateSecuritySettingsResult.RestartNeeded, result);
            var applied = (SystemSecuritySettings)users.Calls.Single(c => c.Name == "ApplySystemSecuritySettings").Args[1];
            var program = Assert.Single(applied.Programs);
            Assert.Equal((@"C:\kiosk\tool.exe", true, (bool?)true, true), (program.Path, program.Denied, program.x64, program.IsGenerated));
        }
    }
}
