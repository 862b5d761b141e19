using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DryIoc;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Modules.Contracts.UI;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.UI;
using GarmeVan.Modules.UI.Dialogs;
using Xunit;

namespace GarmeVan.Tests.Modules.UiAndWindows
{
    public class UiTests
    {
        private static IDialogs BuildDialogs(ModulesHost host, out Fake<ISession> session)
        {
            session = Fake<ISession>.New(out var sessionProxy);
            Fake<ISessions>.New(out var sessions).Answer("get_Default", sessionProxy);
            Fake<ILocalization>.New(out var localization);
            Fake<ITheme>.New(out var theme);
            host.Container.RegisterInstance(host.Container);
            host.Container.RegisterInstance(sessions);
            host.Container.RegisterInstance(localization);
            host.Container.RegisterInstance(theme);
            return host.Module<IDialogs, Dialogs>();
        }

        [Fact] // a front-end dialog is created, shown, closed empty (Cancel) and forgotten
        public async Task LoginDialogClosedEmptyIsCancelled()
        {
            using var host = new ModulesHost();
            var dialogs = BuildDialogs(host, out _);
            IDialog created = null, closed = null;
            dialogs.Created += d => created = d;
            dialogs.Closed += d => closed = d;

            var login = dialogs.CreateLoginDialog();
            Assert.Same(login, created);
            Assert.StartsWith("__system/sk-login[", login.Id);
            Assert.Same(login, dialogs.FindById(login.Id));

            var shown = login.Show();
            Assert.True(login.IsVisible);
            login.Close();
            Assert.Equal(DialogCloseResult.Cancel, (await shown).CloseResult);
            for (var i = 0; i < 50 && closed == null; i++) await Task.Delay(20);
            Assert.Same(login, closed);
            Assert.Null(dialogs.FindById(login.Id));
        }

        [Fact] // a dialog bound to the session is removed when the session ends
        public void DialogEndsWithItsSession()
        {
            using var host = new ModulesHost();
            var dialogs = BuildDialogs(host, out var session);
            var login = dialogs.CreateLoginDialog();
            var shown = login.Show();

            session.Raise("SessionEnding");

            Assert.True(shown.Wait(2000));
            Assert.Equal(DialogCloseResult.Cancel, shown.Result.CloseResult);
        }

        [Fact] // clock visibility changes are told; taskbar windows are minimized and restored
        public void TaskbarClockAndMinimizedWindows()
        {
            var window = Fake<IWindow>.New(out var windowProxy)
                .Answer("get_IsVisible", true)
                .Answer("get_Rectangle", new Rectangle(0, 0, 100, 100));
            Fake<IWindows>.New(out var windows).Answer("get_AllTaskbarWindows", new[] { windowProxy });
            var taskbar = new Taskbar(windows, new GarmeVanConfig());
            var told = new List<bool>();
            taskbar.ClockVisibilityChanged += visible => told.Add(visible);

            taskbar.ShowClock = true;
            taskbar.ShowClock = true;
            taskbar.ShowClock = false;
            taskbar.MinimizeTaskbarWindows();
            taskbar.RestoreMinimizedTaskbarWindows();

            Assert.Equal(new[] { true, false }, told);
            Assert.Equal(new object[] { true, false }, window.Calls.Where(c => c.Name == "set_IsMinimized").Select(c => c.Args[0]));
        }
    }
}
