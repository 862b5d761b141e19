using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.RawInput;
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.Executer;
using GarmeVan.Startup.Sensors;
using GarmeVan.Startup.Ui.ViewModels.Dialogs;
using DryIoc;
using Xunit;

namespace GarmeVan.Tests.Startup
{
    public class StartupJobsTests
    {
        [Fact]
        public void EmergencyKeyCombosFlagDuplicatesAndReturnBothCombos()
        {
            var first = new KeyCombo { Keys = new[] { ScanCode.Escape, ScanCode.D1, ScanCode.D2, ScanCode.None } };
            var dialog = new EmergencyKeyboardDriverKeyComboViewModel(new[] { first }, null, null, null, null);

            dialog.Key10 = ScanCode.D3;
            dialog.Key11 = ScanCode.D3;
            dialog.Key12 = ScanCode.D4;
            Assert.True(dialog.HasErrors);
            Assert.NotNull(dialog.GetErrors(nameof(dialog.Key10)));
            Assert.Null(dialog.GetErrors(nameof(dialog.Key12)));
            Assert.False(dialog.ApplyCommand.CanExecute(null));

            dialog.Key11 = ScanCode.D5;
            Assert.False(dialog.HasErrors);
            dialog.ApplyCommand.Execute(null);
            var combos = dialog.GetResultAsync().Result;
            Assert.True(combos[0].Keys.Take(3).SequenceEqual(new[] { ScanCode.Escape, ScanCode.D1, ScanCode.D2 }));
            Assert.True(combos[1].Keys.Take(3).SequenceEqual(new[] { ScanCode.D3, ScanCode.D5, ScanCode.D4 }));
        }

        [Fact]
        public void ASingleComboCanBeAppliedWithTheSecondLeftEmpty()
        {
            var first = new KeyCombo { Keys = new[] { ScanCode.Escape, ScanCode.D1, ScanCode.D2, ScanCode.None } };
            var dialog = new EmergencyKeyboardDriverKeyComboViewModel(new[] { first }, null, null, null, null);

            Assert.False(dialog.HasErrors);
            Assert.True(dialog.ApplyCommand.CanExecute(null));
        }

        [Fact]
        public void KeyboardInputOfTheExecuterReachesTheActivityMonitorWithItsDeviceId()
        {
            // As App.OnStartup joins them: raw input from the executer's child arrives at its host-side handler.
            RawInputHandler.Instance.GetRemoteRawInputHandler = () => RemoteRawInputHandlerExecuter.Instance.RemoteRawInputHandler;
            var monitor = new KeyboardActivityMonitor();
            var received = new TaskCompletionSource<DeviceInputInfo>();
            monitor.DataGenerated += info => received.TrySetResult(info);

            RemoteRawInputHandlerExecuter.Instance.RemoteRawInputHandler.FireKeyboardDataReceived(
                new InputKeyboardData { ScanCode = 0x1E, VirtualKey = 'A', Flags = InputKeyboardData.KeyboardFlags.Up, ExtraInformation = 42 });

            Assert.True(received.Task.Wait(10000));
            var input = received.Task.Result;
            Assert.Equal(42u, input.DeviceId);
            Assert.Equal('A', input.Character);
            Assert.Equal(DeviceInputInfoEvent.KeyUp, input.Event);
        }

        [Fact]
        public void SiteRemoteResolvesFromTheSetupToolsContainerWithoutARunningRuntime()
        {
            // The install folder's system texts, which the localization loads (not in the tree).
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Config", "Script", "Strings"));
            File.WriteAllText(Path.Combine(folder, "Config", "Script", "Strings", "de_systemTexts.xml"), "<StringTable DefaultLocale=\"en\"><Locale Name=\"en\" /></StringTable>");
            System.Environment.SetEnvironmentVariable("GarmeVanFolder", folder);
            // As App.OnStartup builds it; ApplicationViewModel (on WPF's SizeToContent) cannot load under Mono: the host's edge.
            var hostType = typeof(KeyboardActivityMonitor).Assembly.GetType("KioskServiceHost");
            using var host = (IDisposable)Activator.CreateInstance(hostType, true);
            var container = (IContainer)hostType.GetField("_container", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host);

            Assert.IsType<GarmeVan.Modules.SiteRemote.SiteRemote>(container.Resolve<ISiteRemote>());
        }
    }
}
