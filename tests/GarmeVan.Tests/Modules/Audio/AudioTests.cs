using System.Linq;
using System.Reflection;
using System.Threading;
using DryIoc;
using GarmeVan.Common;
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

        [Fact]
        public void ScreenReaderSystem_TypeChangedWhileEnabled_StartsTheReaderOfTheNewType()
        {
            using var host = new ModulesHost();
            HostFake<ILocalization>.New(out var localization);
            host.Container.RegisterInstance(localization);
            HostFake<IGarmeVanServiceProcesses>.New(out var serviceProcesses);
            host.Container.RegisterInstance(serviceProcesses);
            HostFake<IAudio>.New(out var audio);
            var screenReader = new GarmeVan.Modules.Accessibility.ScreenReaderSystem(host.Container, audio);
            var state = (EventControlledAsyncStartAndStopStateMachine)typeof(GarmeVan.Modules.Accessibility.ScreenReaderSystem)
                .GetField("state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screenReader);
            int StartedReaders() => host.Logger.CachedLogEntries.Count(e => e.Text?.StartsWith("Starting screen reader service") == true);

            screenReader.Type = ScreenReaderType.Jaws;
            screenReader.Enabled = true;
            Assert.True(SpinWait.SpinUntil(() => state.State == StartStopStates.Started, 5000));
            Assert.Equal(1, StartedReaders());

            // Jaws and Jupiter share one reader class; the switch must still drop the old reader and start a new one.
            screenReader.Type = ScreenReaderType.Jupiter;

            Assert.True(SpinWait.SpinUntil(() => state.State == StartStopStates.Started && StartedReaders() == 2, 5000));
        }
    }
}
