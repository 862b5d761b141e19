using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.PerformanceSystem;
using Dralevio.Longinus.Client.StatisticsSystem;
using Dralevio.Longinus.Client.Watchdog;
using Dralevio.Longinus.Common;
using GarmeVan.Remote.Client;
using GarmeVan.Remote.Client.GarmeVan;
using Xunit;

namespace LonginusClient
{
    // A host counter that counts its readings.
    internal sealed class CountingCounter : k_CounterBase
    {
        private float value;
        public CountingCounter(long id, ICounterDefinition definition) : base(id, definition) { }
        public override bool IsInitialized => true;
        public override void Initialize() { }
        public override float NextValue() => ++value;
    }

    internal sealed class CountingHelper : IPerformanceCounterHelper
    {
        public void CloseSharedResources() { }
        public k_CounterBase CreateCounter(long refValue, ICounterDefinition counterDef) => new CountingCounter(refValue, counterDef);
        public ICounterDefinition[] ExpandCounterDefinition(ICounterDefinition counterDef) => new[] { counterDef };
    }

    public class LonginusClientTests
    {
        [Fact] // data for a new stream defines it with the value type of T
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

        [Fact] // log store: ids for uploaded ranges, equal messages grouped, oldest cut first
        public void LogManagerDeletesUploadedRangesAndCutsOldest()
        {
            var log = new k_LogManager("client");
            var written = 0;
            log.MessageWritten += m => written++;
            foreach (var text in new[] { "a", "a", "b", "c", "d" })
                log.Warning(text);
            var messages = log.GetMessages(2, null, true, out var first, out var last);
            Assert.Equal(new[] { "a", "b" }, messages.Select(m => m.Text));
            Assert.Equal((0L, 2L), (first.Value, last.Value));
            Assert.Equal(3, log.DeleteMessages(first.Value, last.Value));
            Assert.Equal(1, log.LimitMessagesTo(1, 1));
            Assert.Equal("d", Assert.Single(log.GetNewestMessages(5, out _, out _)).Text);
            Assert.Equal(5, written);
        }

        [Fact] // performance counters set by the server are read at their interval
        public void PerformanceMonitorReadsConfiguredCounters()
        {
            using var monitor = new k_PerformanceMonitor(new CountingHelper());
            var sampled = new ManualResetEventSlim();
            monitor.SampleAdded += (d, s) => { if (s.Value >= 2) sampled.Set(); };
            monitor.Counters = new ICounterDefinition[] { new k_CounterDefinition("Processor", "% Processor Time", "_Total", TimeSpan.FromMilliseconds(20)) };
            Assert.True(sampled.Wait(5000));
            Assert.Equal("_Total", Assert.Single(monitor.GetCounterData()).Definition.InstanceName);
            monitor.Counters = null;
            Assert.Empty(monitor.GetCounterData());
        }

        [Fact] // registration kept for 027/007: survives a restart; master password onto the blackboard; removable
        public void RegistrationIsKeptAcrossRestartsAndRemoved()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "registration.dat");
            var blackboard = new k_BlackboardManager();
            var registration = new k_ClientRegistration(file, blackboard);
            var changes = new List<e_RegistrationChange>();
            registration.RegistrationChanged += (r, c) => changes.Add(c);
            Assert.False(registration.IsRegistered);
            var guid = Guid.NewGuid();
            registration.UpdateRegistrationData(new ServerInfo("server.local", 443, true, 7, "m", guid, new byte[] { 1, 2 }, "team", null, null, -1) { MasterPassword = "pw" }, true);

            var restarted = new k_ClientRegistration(file, blackboard);
            Assert.True(restarted.IsRegistered);
            Assert.Equal((guid, "server.local", 443), (restarted.MachineGuid.Value, restarted.HostOrIpAddress, restarted.Port));
            Assert.True(blackboard.Get(string.Empty).TryGetValue<string>("CtS.Security.MasterPassword", out var pw) && pw == "pw");
            Assert.True(restarted.RemoveRegistrationData());
            Assert.False(new k_ClientRegistration(file, blackboard).IsRegistered);
            Assert.Equal(new[] { e_RegistrationChange.Registered }, changes);
        }

        [Fact]
        public void DesktopAndPowerEventsAreHighPriority()
        {
            Assert.True(new k_SessionEventInfo("s", e_SystemActivityEvent.PowerManagementResume).HighPriority);
            Assert.False(new k_SessionEventInfo("s", e_SystemActivityEvent.UserLogon).HighPriority);
        }

        [Fact] // the runtime under %GarmeVanPath% becomes the executable, with its file version
        public void GarmeVanApplicationFindsTheRuntime()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var env = new k_EnvironmentDescription(new k_OperatingSystem(Environment.OSVersion, e_ProcessorArchitecture.X64));
            Environment.SetEnvironmentVariable("GarmeVanPath", Path.Combine(dir, "gv"));
            Assert.Null(new GarmeVanApplicationConfiguration(env).Executable);
            var exe = Path.Combine(dir, "gv") + "\\GarmeVan.exe"; // the product's Windows path, as it reads on this host
            File.Copy(typeof(LonginusClientTests).Assembly.Location, exe);
            var app = new GarmeVanApplicationConfiguration(env);
            Assert.Equal(exe, app.Executable);
            Assert.EndsWith("ClientConfig.json", app.SecondConfigPath);
            Assert.NotNull(app.ExecutableVersion);
            Assert.False(app.Start);
        }

        [Fact] // rules with actions, arguments and sub-actions through XML; IntervalInMs is required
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

        [Fact]
        public void ApplicationUniqueNameIsExecutableElseDisplayName()
        {
            var app = new k_ApplicationConfiguration { DisplayName = "Shown" };
            Assert.Equal("Shown", app.UniqueName);
            app.Executable = "/opt/kiosk/Kiosk.App.exe";
            Assert.Equal("Kiosk.App", app.UniqueName);
        }

        [Fact] // at most maxCapacity items, oldest dropped; removal only from the head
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

        [Fact] // job arguments are looked up regardless of case
        public void NewJobArgumentsIgnoreCase()
        {
            var args = new NewJobArgs("run", new Dictionary<string, string> { { "Path", "/x" } });
            Assert.Equal("/x", args.Arguments["PATH"]);
        }
    }
}
