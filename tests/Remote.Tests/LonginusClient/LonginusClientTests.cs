using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Dralevio.Common;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.StatisticsSystem;
using Dralevio.Longinus.Client.Watchdog;
using Dralevio.Longinus.Common;
using GarmeVan.Remote.Client;
using GarmeVan.Remote.Client.GarmeVan;
using Xunit;

namespace LonginusClient
{
    public class LonginusClientTests
    {
        [Fact] // 022-J1: data for a new stream defines it with the value type of T
        public void StatisticsDataDefinesMissingStreams()
        {
            var streams = new k_StatisticsManager();
            streams.AddDataNDefinition("uptime", DateTime.UtcNow, 5L);
            streams.AddDataNDefinition("online", new[] { DateTime.UtcNow, DateTime.UtcNow }, new[] { true, false });
            streams.AddDataNDefinition("uptime", DateTime.UtcNow, 6L);
            Assert.Equal(e_StatisticsValueType.Int64, streams.GetData("uptime").StreamDefinition.ValueType);
            Assert.Equal(new[] { 5L, 6L }, streams.GetData("uptime").GetData<long>().Select(s => s.Value));
            Assert.Equal(e_StatisticsValueType.Boolean, streams.GetData("online").StreamDefinition.ValueType);
            Assert.Throws<ArgumentException>(() => streams.AddDataNDefinition("price", DateTime.UtcNow, 1.5m));
            streams.ClearData(DateTime.UtcNow);
            Assert.Empty(streams.GetData("uptime").GetData<object>());
            streams.UpdateDefinition(new k_StreamDefinition("uptime", e_StatisticsValueType.Int32));
            Assert.Equal(e_StatisticsValueType.Int32, streams.GetData("uptime").StreamDefinition.ValueType);
        }

        [Fact] // 022-J2
        public void DesktopAndPowerEventsAreHighPriority()
        {
            Assert.True(new k_SessionEventInfo("s", e_SystemActivityEvent.PowerManagementResume).HighPriority);
            Assert.False(new k_SessionEventInfo("s", e_SystemActivityEvent.UserLogon).HighPriority);
        }

        [Fact] // 022-J3: the runtime under %GarmeVanPath% becomes the executable, with its file version
        public void GarmeVanApplicationFindsTheRuntime()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var env = new k_EnvironmentDescription(new k_OperatingSystem(Environment.OSVersion, e_ProcessorArchitecture.X64));
            Environment.SetEnvironmentVariable("GarmeVanPath", Path.Combine(dir, "gv"));
            Assert.Null(new GarmeVanApplicationConfiguration(env).Executable);
            var exe = Path.Combine(dir, "gv") + "\\GarmeVan.Runtime.exe"; // the product's Windows path, as it reads on this host
            File.Copy(typeof(LonginusClientTests).Assembly.Location, exe);
            var app = new GarmeVanApplicationConfiguration(env);
            Assert.Equal(exe, app.Executable);
            Assert.EndsWith("ClientConfig.json", app.SecondConfigPath);
            Assert.NotNull(app.ExecutableVersion);
            Assert.False(app.Start);
        }

        [Fact] // 022-J4: rules with actions, arguments and sub-actions through XML; IntervalInMs is required
        public void RuleConfigurationRoundTripsThroughXml()
        {
            var rule = new k_RuleConfiguration
            {
                Name = "r", ApplicationName = "app", IntervalInMs = 250, SendSessionCommands = true,
                FailureActions = new List<k_ActionConfiguration> { new k_ActionConfiguration {
                    ActionId = "Reset", Arguments = new Dictionary<string, string> { { "IntervalInSecs", "60" } },
                    SubActions = new List<k_ActionConfiguration> { new k_ActionConfiguration { ActionId = "KillRule", ActionAlias = "emergency" } } } }
            };
            var serializer = new XmlSerializer(typeof(k_RuleConfiguration));
            var text = new StringWriter();
            serializer.Serialize(text, rule);
            var read = (k_RuleConfiguration)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(("r", "app", 250, true), (read.Name, read.ApplicationName, read.IntervalInMs, read.SendSessionCommands));
            var action = Assert.Single(read.FailureActions);
            Assert.Equal("60", action.Arguments["IntervalInSecs"]);
            Assert.Equal("emergency", Assert.Single(action.SubActions).ActionAlias);
            Assert.ThrowsAny<Exception>(() => serializer.Deserialize(new StringReader("<k_RuleConfiguration Name='x'/>")));
        }

        [Fact] // 022-J5
        public void ApplicationUniqueNameIsExecutableElseDisplayName()
        {
            var app = new k_ApplicationConfiguration { DisplayName = "Shown" };
            Assert.Equal("Shown", app.UniqueName);
            app.Executable = "/opt/kiosk/Kiosk.App.exe";
            Assert.Equal("Kiosk.App", app.UniqueName);
        }

        [Fact] // 009-J1: at most maxCapacity items, oldest dropped; removal only from the head
        public async Task ClientStorageKeepsNewestAndRemovesInOrder()
        {
            var storage = new ClientStorageBase<string>(2);
            var added = new List<string>();
            storage.ItemAdded += (s, e) => { added.Add(e.Value); return Task.CompletedTask; };
            foreach (var item in new[] { "a", "b", "c" })
                await storage.Enqueue(item);
            Assert.Equal(new[] { "a", "b", "c" }, added);
            Assert.Equal(new[] { "b", "c" }, storage);
            storage.Remove("c");
            Assert.True(storage.TryGetFirst(5, out var items));
            Assert.Equal(new[] { "b", "c" }, items);
            storage.Remove(items);
            Assert.True(storage.IsEmpty);
            Assert.False(storage.TryGetFirst(out _));
        }

        [Fact] // 009-J4: job arguments are looked up regardless of case
        public void NewJobArgumentsIgnoreCase()
        {
            var args = new NewJobArgs("run", new Dictionary<string, string> { { "Path", "/x" } });
            Assert.Equal("/x", args.Arguments["PATH"]);
        }
    }
}
