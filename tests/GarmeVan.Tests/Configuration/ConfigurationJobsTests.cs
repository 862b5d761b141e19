using System;
using System.Diagnostics;
using System.Windows.Forms;
using GarmeVan.Configuration;
using JsonRPC;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarmeVan.Tests.Configuration
{
    public class ConfigurationJobsTests
    {
        [Fact]
        public void ConfigLoadsWithConstructorDefaultsAndRoundTrips()
        {
            var serializer = JsonSerializerHelper.CreateNew(null);
            var json = @"{ ""version"": ""7"", ""applications"": [ { ""name"": ""app"", ""watchdogConfig"": {
                ""pingBehavior"": { ""pingType"": ""appActive"", ""intervalInSeconds"": 5 },
                ""exitBehavior"": { ""restartBehavior"": { ""allowRestarts"": true } } } } ] }";

            var config = JObject.Parse(json).ToObject<GarmeVanConfig>(serializer);
            var again = JObject.FromObject(config, serializer).ToObject<GarmeVanConfig>(serializer);

            foreach (var loaded in new[] { config, again })
            {
                var watchdog = loaded.Applications[0].WatchdogConfig;
                Assert.Null(loaded.Security);
                Assert.Equal(PingType.AppActive, watchdog.PingBehavior.PingType);
                Assert.Equal(5, watchdog.PingBehavior.IntervalInSeconds);
                Assert.Equal(60, watchdog.PingBehavior.GracePeriodInSeconds);
                Assert.True(watchdog.PingBehavior.TerminateOnTimeout);
                Assert.True(watchdog.ExitBehavior.RestartBehavior.AllowRestarts);
                Assert.Equal(30, watchdog.ExitBehavior.RestartBehavior.ResetRestartCountAfterSeconds);
                Assert.True(watchdog.ChildProcesses.TerminateOnStop);
                Assert.Equal(WindowStyle.Normal, watchdog.Window.WindowStyle);
            }
        }

        [Fact]
        public void UrlFilterMatchesHostWildcardAndEverythingBelowItsPath()
        {
            var filter = new UrlFilter { Host = "*.example.org", Path = "/docs" };
            filter.EnsureState(value => value);

            Assert.True(filter.IsMatching(new Uri("http://a.example.org/docs/x")));
            Assert.False(filter.IsMatching(new Uri("http://example.com/docs/x")));
            Assert.False(filter.IsMatching(new Uri("http://a.example.org/other")));
        }

        [Fact]
        public void HttpExtUrlFilterBecomesAnHttpUrl()
        {
            var slashes = new UrlFilter { Url = "http-ext://intranet/*" };
            var backslashes = new UrlFilter { Url = @"http-ext:\\intranet\docs\*" };
            slashes.EnsureState(value => value);
            backslashes.EnsureState(value => value);

            Assert.True(slashes.IsMatching(new Uri("http://intranet/start")));
            Assert.True(backslashes.IsMatching(new Uri("http://intranet/docs/a.html")));
        }

        [Fact]
        public void IndirectProgramMatchesByNameOrModule()
        {
            Assert.True(new IndirectlyLaunchedProgramConfig { Name = "note*" }.IsMatching("notepad", @"C:\Windows\notepad.exe"));
            Assert.True(new IndirectlyLaunchedProgramConfig { Module = @"C:\apps\*" }.IsMatching("tool", @"C:\apps\tool.exe"));
            Assert.False(new IndirectlyLaunchedProgramConfig { Module = @"C:\apps\*" }.IsMatching("tool", @"C:\other\tool.exe"));
        }

        [Fact]
        public void WindowRulesCompareByValueAndDescribeTheirFilter()
        {
            var filter = new WindowFilter { Title = "Print", Class = "#32770" };
            var rule = new WindowBlockRule { Filter = filter, BlockConfig = new WindowBlockConfig() };

            Assert.Equal(filter, new WindowFilter { Title = "Print", Class = "#32770" });
            Assert.Contains("Print", filter.ToString());
            Assert.Contains("#32770", rule.ToString());
            Assert.Equal("DefaultSession", new DialogHtmlConfig().BindToSession);
        }

        [Fact]
        public void UnitsConvertAndMonitorsMapToDistinctIndices()
        {
            Assert.Equal(2.54, UnitTypeConverter.Convert(1, UnitType.Inch, UnitType.Centimeter), 6);
            Assert.Equal(1000, UnitTypeConverter.Convert(1, UnitType.Millimeter, UnitType.Microns), 6);
            Assert.Equal(-1, MonitorReference.None.ToMonitorIndex());
            Assert.Equal(-2, MonitorReference.Primary.ToMonitorIndex());
            Assert.Equal(0, MonitorReference.Screen1.ToMonitorIndex());

            var bounds = Screen.AllScreens[0].Bounds;
            var centre = new Unit2D(0.5, 0.5, UnitMode.Percentage, MonitorReference.Screen1).ToPixels();
            Assert.Equal(bounds.Left + bounds.Width / 2.0, centre.X);
            Assert.Equal(bounds.Top + bounds.Height / 2.0, centre.Y);
        }

        [Fact]
        public void WindowStyleMapsToProcessWindowStyleByName()
        {
            Assert.Equal(ProcessWindowStyle.Maximized, EnumConverter<WindowStyle, ProcessWindowStyle>.ToEnum(WindowStyle.Maximized));
            Assert.Equal(ProcessWindowStyle.Hidden, EnumConverter<WindowStyle, ProcessWindowStyle>.ToEnum(WindowStyle.Hidden));
        }
    }
}
