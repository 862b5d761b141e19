using System.Linq;
using DryIoc;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Audio;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Storage;
using Xunit;

namespace GarmeVan.Tests.Modules.Audio
{
    public class AudioTests
    {
        [Fact]
        public void Initialize_ListsTheHostsEndpoints_AndTheConfiguredRegexPicksThePlaybackDevice()
        {
            // The audio host's stand-in (stubs/CSCore) lists the endpoints named here; the first of each flow is default.
            System.Environment.SetEnvironmentVariable("CSCORE_AUDIO_DEVICES", "render:Speakers;render:Headset USB;capture:Microphone");
            // The storage module keeps its files under the user-data folder the runtime's environment names.
            System.Environment.SetEnvironmentVariable("KeyLocalUserData", System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N")));
            var config = new GarmeVanConfig { System = new SystemConfig { Audio = new AudioConfig { DefaultPlaybackDeviceRegex = "^Headset" } } };
            using var host = new ModulesHost(config);
            host.Container.RegisterInstance<IContainer>(host.Container);
            HostFake<IRuntime>.New(out var runtime);
            host.Container.RegisterInstance(runtime);
            host.Module<IStorage, GarmeVan.Modules.Storage.Storage>();
            HostFake<ILocalization>.New(out var localization);
            host.Container.RegisterInstance(localization);
            HostFake<IGarmeVanServiceSystem>.New(out var serviceSystem);
            host.Container.RegisterInstance(serviceSystem);
            var audio = (GarmeVan.Modules.Audio.Audio)host.Module<IAudio, GarmeVan.Modules.Audio.Audio>();

            audio.InitializeSync();

            Assert.Equal(new[] { "Headset USB", "Speakers" }, audio.PlaybackDevices.Select(d => d.Name).OrderBy(n => n));
            Assert.Equal("Speakers", audio.DefaultPlaybackDevice.Name);
            Assert.Equal("Microphone", Assert.Single(audio.RecordingDevices).Name);
            Assert.Equal("Headset USB", audio.FindInitialPlaybackDevice().Name);
        }
    }
}
