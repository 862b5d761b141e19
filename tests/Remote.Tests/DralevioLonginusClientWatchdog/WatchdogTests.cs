using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Configuration;
using Dralevio.Configuration.Manager;
using Dralevio.Configuration.ReaderWriter;
using Dralevio.Longinus.Client.Watchdog;
using Dralevio.Longinus.Client.Watchdog.Actions;
using GarmeVan.Remote.Client;
using Xunit;

namespace DralevioLonginusClientWatchdog
{
    // The watchdog's host on Linux: processes through System.Diagnostics; a restart is counted, not done.
    internal sealed class LinuxHost : IOsHelper, IProcessHelper, ITerminalSessionHelper
    {
        public int Restarts;
        public Process FindProcessByName(int? sessionId, string name) => Process.GetProcessesByName(name).FirstOrDefault();
        public Process FindProcessByPath(int? sessionId, string path, string arguments) => null;
        public bool SetMainWindowTopMost(Process process) => false;
        public Process StartVisibleInConsoleSession(bool asSystem, ProcessStartInfo info) => Process.Start(info);
        public bool WaitForMainWindow(Process process, DateTime utcWaitTill) => false;
        public bool IsCurrentProcess32BitOn64BitProcessor() => false;
        public int GetUpdateNotificationLevel() => 0;
        public void LogoffUser() { }
        public void Restart() => Interlocked.Increment(ref Restarts);
        public void Shutdown() { }
        public bool SetSystemTime(DateTimeOffset time) => false;
        public bool IsPhysicalConsoleActive() => true;
        public bool IsPhysicalConsoleExist() => true;
    }

    public class WatchdogTests
    {
        static readonly LinuxHost Host = new LinuxHost();
        static readonly Watchdog Dog = Watchdog.Create(Host, Host, Host);

        static IAction Action(string id, params string[] args)
        {
            var action = Dog.CreateAction(id);
            var arguments = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i += 2)
                arguments[args[i]] = args[i + 1];
            action.Initialize(arguments);
            return action;
        }

        static k_Rule Rule(string name, bool direct = true) => new k_Rule { Name = name, Interval = TimeSpan.FromMilliseconds(50), Watchdog = direct ? Dog : null };

        // A child process with a name of its own (a copy of sleep), so that finders see no other process.
        static string SleepCopy(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy("/bin/sleep", path);
            return path;
        }

        [Fact] // the scheduler runs rules; a failing test sets Error; a throwing rule is removed and reported
        public void ScheduledRulesReportStateAndDropBrokenRules()
        {
            var error = new ManualResetEventSlim();
            var broken = new ManualResetEventSlim();
            RuleStateChangedEventHandler onState = (r, o, n) => { if (r.Name == "j1" && n == e_RuleState.Error) error.Set(); };
            RuleBrokenEventHandler onBroken = (r, e) => { if (r.Name == "j1broken") broken.Set(); };
            Dog.RuleStateChangedEvent += onState;
            Dog.RuleBrokenEventHandler += onBroken;
            var rule = Rule("j1", false);
            rule.AddTestAction(Action("ExternalProgramTest", "FileName", "sh", "Arguments", "-c \"exit 3\"", "ErrorCode", "3"));
            var brokenRule = Rule("j1broken", false);
            brokenRule.AddTestAction(Action("ExternalProgramTest", "FileName", "/nonexistent/program", "SuccessCode", "0"));
            Assert.Throws<InvalidOperationException>(() => Dog.AddRule(new k_Rule { Name = "fast", Interval = TimeSpan.FromMilliseconds(10) }));
            Dog.AddRule(rule);
            Dog.AddRule(brokenRule);
            Dog.Start();
            try
            {
                Assert.True(error.Wait(10000));
                Assert.True(broken.Wait(10000));
                Assert.False(Dog.ContainsRule(brokenRule));
                Assert.True(Dog.ContainsRule(rule));
            }
            finally
            {
                Dog.Stop();
                Dog.Clear();
                Dog.RuleStateChangedEvent -= onState;
                Dog.RuleBrokenEventHandler -= onBroken;
            }
        }

        [Fact] // rules read from configuration: FindProcess through the host, Reset restarts, Emergency runs its sub-action
        public void ConfiguredRuleRestartsWhenItsProcessIsMissing()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            var marker = file + ".emergency";
            File.WriteAllText(file, @"<Configuration><Watchdog><Rules><Rule Name='cfg' IntervalInMs='100'>
  <PreparationActions><Action ActionId='FindProcess'><Arguments>
    <Argument Name='FinderType' Value='" + typeof(ProcessNameFinder).AssemblyQualifiedName + @"'/>
    <Argument Name='ProcessNameWildcard' Value='no-such-process'/></Arguments></Action></PreparationActions>
  <TestActions><Action ActionId='ProcessRunningTest'/></TestActions>
  <FailureActions><Action ActionId='Reset'><Arguments>
    <Argument Name='MinErrorsInInterval' Value='2'/><Argument Name='IntervalInSecs' Value='60'/></Arguments></Action></FailureActions>
</Rule><Rule Name='cfg2' IntervalInMs='100'><TestActions><Action ActionId='ProcessRunningTest'/></TestActions>
  <FailureActions><Action ActionId='Emergency'><Arguments>
    <Argument Name='MinErrorsInInterval' Value='2'/><Argument Name='IntervalInSecs' Value='60'/></Arguments>
    <SubActions><Action ActionId='ExternalProgramTest' ActionAlias='emergency'><Arguments>
      <Argument Name='FileName' Value='touch'/><Argument Name='Arguments' Value='" + marker + @"'/><Argument Name='SuccessCode' Value='0'/></Arguments></Action></SubActions>
  </Action></FailureActions>
</Rule></Rules></Watchdog></Configuration>");
            var app = DralevioCommon.CommonTests.NewApplication(DralevioCommon.CommonTests.TempDir(), "<Configuration/>");
            var source = new k_ConfigurationSource();
            source.AddReader(new k_XmlUriConfigurationReader(file), true, 0);
            var manager = new k_ConfigurationManager();
            manager.AddConfiguration("Default", new k_Configuration { Source = source });
            app.Register(manager, typeof(IConfigurationManager));
            app.Register(Host, typeof(IOsHelper));
            app.Register(Host, typeof(IProcessHelper));
            app.Register(Host, typeof(ITerminalSessionHelper));
            var component = new WatchdogComponent();
            component.Initialize(app, new k_ConfigurationLinkArguments { Name = "Default", Path = "Watchdog" });
            try
            {
                Assert.Same(Dog, app.FindThrow<IWatchdog>());
                var rule = Dog.Rules.Single(r => r.Name == "cfg");
                int before = Host.Restarts;
                Assert.False(rule.Execute());
                Assert.Equal(before, Host.Restarts);
                Assert.False(rule.Execute());
                Assert.Equal(before + 1, Host.Restarts);

                var withEmergency = Dog.Rules.Single(r => r.Name == "cfg2"); // sub-actions and aliases from configuration
                withEmergency.Execute();
                Assert.False(File.Exists(marker));
                withEmergency.Execute();
                Assert.True(File.Exists(marker));
            }
            finally
            {
                component.Dispose();
                Dog.Clear();
            }
        }

        [Fact] // running, memory and responding tests follow a child process; CloseProgram kills it
        public void ProcessTestsFollowAChildProcessUntilClosed()
        {
            using var child = Process.Start(SleepCopy("wdj3sleep"), "30");
            var rule = Rule("j3");
            rule.AddPreparationAction(Action("FindProcess", "FinderType", typeof(ProcessNameFinder).AssemblyQualifiedName, "ProcessNameWildcard", "wdj3sleep"));
            rule.AddTestAction(Action("ProcessRunningTest"));
            rule.AddTestAction(Action("ProcessRespondingTest", "TimeoutSecs", "0"));
            rule.AddTestAction(Action("ProcessMemoryTest", "MemoryWorkingSetMaxLimit", "1", "MinDurationInSecs", "0"));
            rule.AddFailureAction(Action("CloseProgram"));
            Assert.True(rule.Execute());   // first reading over the memory limit is tolerated
            Assert.Equal(child.Id, Assert.Single(rule.Processes).Id);
            Assert.False(rule.Execute());  // second one fails: the process is closed
            Assert.True(child.WaitForExit(10000));
            Assert.Equal(0, rule.ProcessCount);
            Assert.False(rule.Execute());
        }

        [Fact] // StartProgram starts through the host and keeps the main process in the rule
        public void StartProgramKeepsTheStartedMainProcess()
        {
            var rule = Rule("j4");
            rule.AddTestAction(Action("ProcessRunningTest"));
            rule.AddFailureAction(Action("StartProgram", "FileName", SleepCopy("wdj4sleep"), "Arguments", "30", "StartupTimeInMs", "0", "IsMainProcess", ""));
            Assert.False(rule.Execute());
            var started = Assert.Single(rule.Processes);
            try
            {
                Assert.True(rule.Execute());
                Assert.Equal(e_RuleState.Ok, rule.State);
            }
            finally
            {
                started.Kill();
            }
        }

        [Fact] // StartProgram with IsMainProcess false keeps the started process out of the rule
        public void StartProgramWithIsMainProcessFalseKeepsNoProcess()
        {
            var rule = Rule("j4b");
            rule.AddTestAction(Action("ProcessRunningTest"));
            rule.AddFailureAction(Action("StartProgram", "FileName", SleepCopy("wdj4bsleep"), "Arguments", "1", "StartupTimeInMs", "0", "IsMainProcess", "false"));
            Assert.False(rule.Execute());
            Assert.Equal(0, rule.ProcessCount);
        }

        [Fact] // the ping test fails once an app's pings stop growing
        public void PingTestFailsWhenPingsStop()
        {
            var rule = Rule("j6");
            rule.AddTestAction(Action("PingTimeoutTest", "UniqueAppName", "j6app", "MinPings", "1"));
            Assert.True(rule.Execute());
            var app = Dog.GetPingingApp("j6app");
            Assert.True(rule.Execute());
            app.Pings++;
            Assert.True(rule.Execute());
            Assert.False(rule.Execute());
            Dog.RemovePingingApp("j6app");
        }

        [Fact] // KillRule removes the named rules and itself last; the ! operator inverts a test
        public void KillRuleAndNotOperator()
        {
            var victim = Rule("j7victim", false);
            var killer = Rule("j7killer", false);
            killer.AddTestAction(Action("KillRule", "RulesToKill", "j7victim;j7killer"));
            Dog.AddRule(victim);
            Dog.AddRule(killer);
            Assert.True(killer.Execute());
            Assert.False(Dog.ContainsRule(victim));
            Assert.False(Dog.ContainsRule(killer));

            var rule = Rule("j7not");
            rule.AddTestAction(!(k_ActionBase)Action("ProcessRunningTest"));
            Assert.True(rule.Execute());
        }
    }
}
