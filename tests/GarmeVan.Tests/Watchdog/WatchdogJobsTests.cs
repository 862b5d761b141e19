using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Watchdog;
using JsonRPC.Windows.NetPipes;
using Xunit;

namespace GarmeVan.Tests.Watchdog
{
    public class WatchdogJobsTests
    {
        // Process lists and creation events come from WMI, which Mono lacks: here the watchers get none.
        // All other process work stays with the DefaultProcessHelper every watchdog uses.
        private sealed class NoWmi : IProcessHelperFindChildProcesses, IProcessHelperNewProcessDetected
        {
            public Process[] FindChildProcesses(uint parentPid) => new Process[0];

            public event NewProcessDetectedEventHandler NewProcessDetected { add { } remove { } }
        }

        private static GarmeVan.Watchdog.Watchdog NewWatchdog(List<Process> started)
        {
            var watchdog = new GarmeVan.Watchdog.Watchdog();
            watchdog.ProcessHelpers.FindChildProcesses = new NoWmi();
            watchdog.ProcessHelpers.NewProcessDetected = new NoWmi();
            watchdog.ProcessStarted += (process, type) => { if (type == ProcessType.Main) lock (started) started.Add(process); };
            return watchdog;
        }

        private static WatchdogConfig Shell(string script)
        {
            var config = new WatchdogConfig();
            config.Process.FilePath = "/bin/sh";
            config.Process.Arguments = "-c \"" + script + "\"";
            config.PingBehavior.PingType = PingType.None;
            config.ExitBehavior.TimeToWaitForExitInSeconds = 1;
            return config;
        }

        private static T Await<T>(TaskCompletionSource<T> source)
        {
            Assert.True(source.Task.Wait(20000), "timed out");
            return source.Task.Result;
        }

        [Fact]
        public void FailingProgramIsRestartedUntilItsRestartsAreUsedUp()
        {
            var started = new List<Process>();
            var finished = new TaskCompletionSource<bool>();
            var config = Shell("exit 3");
            config.ExitBehavior.RestartBehavior = new RestartBehaviorConfig { AllowRestarts = true, CountOfAllowedRestarts = 2, HandleEveryExitAsFailure = true, RestartDelayInSeconds = 0 };
            var watchdog = NewWatchdog(started);
            watchdog.Finished += failed => finished.TrySetResult(failed);

            watchdog.Start(config);

            Assert.True(Await(finished));
            Assert.Equal(3, started.Count);
        }

        [Fact]
        public void Rules_NoRestartWithoutAllowRestartsAndAlternativeConfigAfterTheLastRestart()
        {
            var started = new List<Process>();
            var finished = new TaskCompletionSource<bool>();
            var watchdog = NewWatchdog(started);
            watchdog.Finished += failed => finished.TrySetResult(failed);
            watchdog.Start(Shell("exit 3"));
            Assert.False(Await(finished));
            Assert.Single(started);

            var alternative = Shell("exit 0");
            var config = Shell("exit 3");
            config.ExitBehavior.RestartBehavior = new RestartBehaviorConfig { AllowRestarts = true, CountOfAllowedRestarts = 0, HandleEveryExitAsFailure = true, RestartDelayInSeconds = 0, AlternativeConfigWhenAllowedRestartsAreExceeded = alternative };
            var second = NewWatchdog(started = new List<Process>());
            var finishedSecond = new TaskCompletionSource<bool>();
            second.Finished += failed => finishedSecond.TrySetResult(failed);
            second.Start(config);
            Assert.False(Await(finishedSecond));
            Assert.Same(alternative, second.Config);
            Assert.Equal(2, started.Count);
        }

        [Fact]
        public void StopKillsTheProgramAndFinishesWithoutError()
        {
            var started = new List<Process>();
            var finished = new TaskCompletionSource<bool>();
            var watchdog = NewWatchdog(started);
            watchdog.Finished += failed => finished.TrySetResult(failed);
            watchdog.StartAndWait(Shell("exec sleep 30"), TimeSpan.FromSeconds(10));

            watchdog.Stop();

            Assert.True(started[0].HasExited);
            Assert.False(Await(finished));
        }

        [Fact]
        public void PingerOverThePipeTerminatesTheProgramWhenPongsStop()
        {
            var name = "GarmeVan.Tests." + Guid.NewGuid().ToString("N");
            var config = Shell("exec sleep 30");
            config.PingBehavior = new PingBehaviorConfig { PingType = PingType.AppActive, Name = name, GracePeriodInSeconds = 1, IntervalInSeconds = 1, PingTimeOutInSeconds = 2 };
            var started = new List<Process>();
            var timedOut = new TaskCompletionSource<bool>();
            var finished = new TaskCompletionSource<bool>();
            var watchdog = NewWatchdog(started);
            watchdog.PingTimeout += () => timedOut.TrySetResult(true);
            watchdog.Finished += failed => finished.TrySetResult(failed);
            watchdog.StartAndWait(config, TimeSpan.FromSeconds(10));

            using (var client = NetPipeClient.MessageClient(string.Format(Pinger.PingerMessageServerNameFormat, name), "tests"))
            {
                Assert.True(client.Start(5000));
                var pinger = client.GetProxy<IPinger>();
                var pings = 0;
                pinger.PingReceived += timeout => { if (Interlocked.Increment(ref pings) <= 2) Task.Run(() => pinger.Pong()); };

                Assert.True(Await(timedOut));
                Assert.Equal(3, pings);
                Await(finished);
                Assert.True(started[0].HasExited);
            }
        }

        [Fact]
        public void SelfPingerTimesOutOnlyWhileAComponentDoesNotAnswer()
        {
            var ponger = new Ponger();
            var answering = true;
            ponger.AddPingableComponent("component", pong => { if (answering) pong(); });
            var timedOut = new TaskCompletionSource<bool>();
            ponger.StartSelfPinger(new PingBehaviorConfig { GracePeriodInSeconds = 1, IntervalInSeconds = 1, PingTimeOutInSeconds = 2 }, sender => timedOut.TrySetResult(true));
            try
            {
                Assert.False(timedOut.Task.Wait(4000));
                answering = false;
                Assert.True(Await(timedOut));
            }
            finally
            {
                ponger.Stop();
            }
        }

        [Fact]
        public void MemoryLimitStopsTheProgram()
        {
            var config = Shell("exec sleep 30");
            config.MemoryWatcher = new MemoryWatcherConfig { Enabled = true, MaxMemoryUsageInBytes = 1, WatchIntervalInSeconds = 1, TimeoutInSeconds = 0 };
            var started = new List<Process>();
            var limit = new TaskCompletionSource<ulong>();
            var finished = new TaskCompletionSource<bool>();
            var watchdog = NewWatchdog(started);
            watchdog.MemoryLimitReached += used => limit.TrySetResult(used);
            watchdog.Finished += failed => finished.TrySetResult(failed);

            watchdog.Start(config);

            Assert.True(Await(limit) > 1);
            Await(finished);
            Assert.True(started[0].HasExited);
        }

        [Fact]
        public void RespondingWatcherChecksAgainOnEveryPing()
        {
            using (var watcher = new ProcessRespondingWatcher(Process.GetCurrentProcess(), 50))
            {
                var first = watcher.PingAsync();
                Assert.True(first.Wait(5000));

                Assert.NotSame(first, watcher.PingAsync());
            }
        }
    }
}
