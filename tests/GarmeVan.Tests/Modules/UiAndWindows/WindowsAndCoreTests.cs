using System;
using System.Collections.Generic;
using GarmeVan.Configuration;
using System.Drawing;
using System.Linq;
using System.Reflection;
using DryIoc;
using GarmeVan.Common.Contracts;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.Windows;
using GarmeVan.Modules.Windows.NotificationIcons;
using Newtonsoft.Json.Linq;
using Vanara.PInvoke;
using Xunit;
using Rectangle = System.Drawing.Rectangle;

namespace GarmeVan.Tests.Modules.UiAndWindows
{
    public class WindowsAndCoreTests
    {
        private static System.Drawing.Rectangle Restrict(System.Drawing.Rectangle window, System.Drawing.Rectangle area)
        {
            var method = typeof(WindowRestrictor).GetMethod("RestrictResizeWindowRect", BindingFlags.NonPublic | BindingFlags.Static);
            var args = new object[] { window, area };
            method.Invoke(null, args);
            return (System.Drawing.Rectangle)args[0];
        }

        [Fact] // a window is shrunk to its area and moved into it; one outside is centred
        public void RestrictedWindowIsKeptInItsArea()
        {
            var area = new Rectangle(100, 100, 800, 600);
            Assert.Equal(area, Restrict(new Rectangle(0, 0, 3000, 2000), area));
            Assert.Equal(new Rectangle(100, 100, 200, 100), Restrict(new Rectangle(50, 80, 200, 100), area));
            Assert.Equal(new Rectangle(400, 350, 200, 100), Restrict(new Rectangle(5000, 5000, 200, 100), area));
        }

        private static NotifyIconData2 TrayData(uint id, string tip, Shell32.NIF flags, Shell32.NIS state = 0) =>
            new NotifyIconData2 { hwnd = 0x1234, uID = id, szTip = tip, uFlags = flags, dwState = state, dwStateMask = state };

        [Fact] // a tray icon copy is matched by window and id; a modify updates its tooltip and hides it
        public void TrayIconFollowsTheShellsUpdates()
        {
            Fake<IWindows>.New(out var windows);
            var icon = new NotificationIcon(TrayData(1, "first", Shell32.NIF.NIF_TIP), new NotificationIconFilter[0], windows);
            var told = new List<object>();
            icon.TooltipChanged += (sender, tip) => told.Add(tip);
            icon.IsVisibleChanged += (sender, visible) => told.Add(visible);

            Assert.True(icon.IsVisible);
            Assert.True(icon.Equals(TrayData(1, null, 0)));
            Assert.False(icon.Equals(TrayData(2, null, 0)));
            icon.ApplyUpdate(TrayData(1, "second", Shell32.NIF.NIF_TIP | Shell32.NIF.NIF_STATE, Shell32.NIS.NIS_HIDDEN));

            Assert.Equal(new object[] { "second", false }, told);
            Assert.Equal("second", icon.Tooltip);
        }

        [Fact] // the SiteRemote power job "Command.Restart" restarts the runtime; an unknown command fails
        public void PowerCommandJobRestartsTheRuntime()
        {
            using var host = new ModulesHost();
            var runtime = Fake<IRuntime>.New(out var runtimeProxy);
            host.Container.RegisterInstance(runtimeProxy);

            new PowerCommandJob("Command.Restart", host.Container).Execute(new Dictionary<string, string>());
            var unknown = new PowerCommandJob("Command.Fly", host.Container);
            unknown.Execute(new Dictionary<string, string>());

            Assert.Equal(new[] { "Restart" }, runtime.Calls.Select(c => c.Name));
            Assert.Equal(1, unknown.Result);
        }

        [Fact] // %PRODUCTKEY% gives the registration URL of the content server's instance
        public void ProductKeyVariableGivesTheRegistrationUrl()
        {
            using var host = new ModulesHost();
            Fake<IContentService>.New(out var content).Answer("get_State", new ContentServiceState { Startpage = "https://server.test/GarmeVan/kiosk1" });
            host.Container.RegisterInstance(content);
            var handler = new StartpageVariableHandler(host.Container);

            Assert.True(handler.TryHandle("PRODUCTKEY", "abc", null, out var result));
            Assert.Equal("https://server.test/registerproductkey2.aspx?key=abc&instance=kiosk1", (string)result.Value);
            Assert.True(handler.TryHandle("PRODUCTKEY", "", null, out result));
            Assert.Null(result.Value);
        }

        [Fact] // an image becomes a PNG data URI (its hidden prefix, then the PNG in base64)
        public void ImageBecomesPngDataUri()
        {
            DataUriSource source = new Bitmap(2, 2);
            var uri = source.ToDataUri();
            var prefix = StringResolver.GetString(-1889621346);

            Assert.StartsWith(prefix, uri);
            var png = Convert.FromBase64String(uri.Substring(prefix.Length));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        }
    }
}
