using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using JsonRPC;
using JsonRPC.Exceptions;
using JsonRPC.ExceptionSerializers;
using JsonRPC.Reflection;
using JsonRPC.Windows.NetPipes;
using JsonRPC.Windows.NetPipes.Authorization;
using GarmeVan.Modules.Contracts.Audio;
using GarmeVan.Tests.Service;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarmeVan.Tests.JsonRPC
{
    [RPC("named")]
    public interface INamed
    {
        [RPCMethod] string Name();
    }

    [RPC("greeter")]
    public interface IGreeter : INamed
    {
        [RPCProperty(CacheType.Fixed)] string Greeting { get; }
    }

    // lists both [RPC] interfaces, as 006's modules do
    public class Greeter : IGreeter, INamed
    {
        public string Name() => "greeter";
        public string Greeting => "hi";
    }

    public enum Pace { Slow, Normal, Fast }

    [RPC("runner")]
    public interface IRunner
    {
        [RPCMethod] string Run(Pace pace = Pace.Fast);
    }

    public class Runner : IRunner
    {
        public string Run(Pace pace = Pace.Fast) => pace.ToString();
    }

    [RPC("tally")]
    public interface ITally
    {
        [RPCMethod] int Remaining(INumbers[] lists);
    }

    public class Tally : ITally
    {
        public int Remaining(INumbers[] lists) => lists.Sum(l => l.Remaining ?? 0);
    }

    public class JsonRpcRuleTests
    {
        [Fact]
        public void ClassListingDerivedAndBaseRpcInterfacesIsServedUnderTopInterface()
        {
            using (var rpc = new RpcFixture())
            {
                rpc.Server.Handler.RegisterInstance(new Greeter());
                var greeter = rpc.Client.GetProxy<IGreeter>();
                Assert.Equal("greeter", greeter.Name());
                Assert.Equal("hi", greeter.Greeting);
            }
        }

        // An instance bound to its owning client connection is an RPC element, so each sound IAudio.CreateSound
        // returns is published under its own id (006's Sound loads no PresentationCore under Mono: the type info is checked).
        [Fact]
        public void EachSoundIsPublishedUnderItsOwnInstanceId()
        {
            var sound = RPCTypeInfoDatabase.Get(typeof(ISound));
            object first = new object(), second = new object();
            Assert.NotEqual(sound.GetInstanceId(first), sound.GetInstanceId(second));
        }

        // A call that leaves out an optional enum argument runs with the argument's declared default.
        [Fact]
        public void LeftOutEnumArgumentTakesItsDefault()
        {
            using (var rpc = new RpcFixture())
            {
                rpc.Server.Handler.RegisterInstance(new Runner());
                Assert.Equal("Fast", rpc.Client.Request<string>("runner.run"));
            }
        }

        // A lazily registered instance whose first load fails is loaded again by the next call.
        [Fact]
        public void LazyInstanceWhoseFirstLoadFailsLoadsOnTheNextCall()
        {
            using (var rpc = new RpcFixture())
            {
                var loads = 0;
                rpc.Server.Handler.RegisterLazyInstance<IRunner>(() => ++loads == 1 ? throw new InvalidOperationException("not ready") : new Runner());
                Assert.ThrowsAny<Exception>(() => rpc.Client.Request<string>("runner.run"));
                Assert.Equal("Fast", rpc.Client.Request<string>("runner.run"));
            }
        }

        // Handed-out results passed back in a list, as the server wrote them, resolve each to its instance.
        [Fact]
        public void HandedOutResultsPassedBackInAListResolveToTheirInstances()
        {
            using (var rpc = new RpcFixture())
            {
                rpc.Server.Handler.RegisterInstance(new Tally());
                rpc.Proxy.Numbers(2);
                rpc.Proxy.Numbers(3);
                var references = rpc.Calc.Handed.Select(n => new JObject
                {
                    [WellKnownConstants.UniqueIdentifierFieldName] = RPCTypeInfoDatabase.Get(typeof(Numbers)).GetInstanceId(n),
                    [WellKnownConstants.RPCTypeFieldName] = RPCTypeInfoDatabase.Get(typeof(Numbers)).TypeName,
                }).ToArray();
                Assert.Equal(5, rpc.Client.Request<int>("tally.remaining", new object[] { references }));
            }
        }

        [Fact]
        public void CancellationTokenArgumentCancelsOnServer()
        {
            using (var rpc = new RpcFixture())
            using (var cts = new CancellationTokenSource())
            {
                var waiting = rpc.Proxy.WaitForCancel(cts.Token);
                cts.Cancel();
                Assert.True(waiting.Wait(5000));
                Assert.True(waiting.Result);
            }
        }

        [Fact]
        public void CallWithoutServerThrowsNotConnected()
        {
            using (var client = NetPipeClient.MessageClient("GarmeVan.Tests.NoServer." + Guid.NewGuid().ToString("N"), "tests"))
                Assert.Throws<NotConnectedRPCException>(() => client.Request<int>("calc.add", 1, 2));
        }

        // The service's pipe is open to everyone: once stopped it takes no client, so a server started after it gets them all.
        [Fact]
        public void StoppedWorldAccessServerTakesNoClient()
        {
            var name = "GarmeVan.Tests.World." + Guid.NewGuid().ToString("N");
            using (var server = NetPipeServer.MessageServer(name, null, WellKnownPipeSecurities.World, null))
            {
                server.Start();
                server.Stop();
            }
            using (var client = NetPipeClient.MessageClient(name, "tests"))
                Assert.False(client.Start(500));
        }

        [Fact]
        public void RedactedStackTraceStaysOnServer()
        {
            using (var rpc = new RpcFixture())
            {
                RPCExceptionSerializer.RedactInternalStackTraces = true;
                try
                {
                    var ex = Assert.Throws<AggregateException>(() => rpc.Proxy.FailAsync("boom").Wait(5000)).InnerException;
                    Assert.Equal("boom", ex.Message);
                    Assert.DoesNotContain("GarmeVan.Tests.JsonRPC.Calc", ex.StackTrace ?? string.Empty);
                }
                finally
                {
                    RPCExceptionSerializer.RedactInternalStackTraces = false;
                }
            }
        }

        private class Resolver : IProcessInfoResolver
        {
            public string Path = @"C:\GarmeVan\Shell.EXE";
            public ProcessInfo GetProcessInfo(uint processId) => new ProcessInfo { ProcessId = processId, ExecutablePath = Path };
        }

        [Fact]
        public void AllowedExecutablesAuthorizeByPathIgnoringCase()
        {
            Assert.True(new AllowedExecutablesClientConnectionAuthorizator(new[] { @"c:\garmevan\shell.exe" }, new Resolver()).IsAuthorized(7));
            Assert.False(new AllowedExecutablesClientConnectionAuthorizator(new[] { @"c:\garmevan\other.exe" }, new Resolver()).IsAuthorized(7));
        }

        // The service (004) hands its authorizator the *.load files beside its exe (SetEnvironmentForJsonRPC); a client whose
        // executable one of them names is let in. The service reads no client pid here (host's edge): the check is made
        // with the list 004 builds and the client's executable path.
        [Fact]
        public void ServiceLoadFilesLetInTheExecutablesTheyName()
        {
            using (var service = new ServiceFixture())
            {
                var directory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                var load = Path.Combine(directory, "GarmeVan.exe.load");
                File.WriteAllText(load, "");
                try
                {
                    typeof(GarmeVan.Service.Service).GetMethod("SetEnvironmentForJsonRPC", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(service.Service, null);
                }
                finally
                {
                    File.Delete(load);
                }
                var allowed = ((AllowedExecutablesClientConnectionAuthorizator)service.Resolve<IClientConnectionAuthorizator>("ServiceClientAuthorizator")).AllowedPaths;
                var client = new Resolver { Path = Path.Combine(directory, "GarmeVan.exe") };
                Assert.True(new AllowedExecutablesClientConnectionAuthorizator(allowed, client).IsAuthorized(7));
            }
        }

        private class Authorizator : IClientConnectionAuthorizator
        {
            public int Error;
            public bool IsAuthorized(uint clientProcessId) => true;
            public void UnableToRetrieveClientProcessId(int errorCode) => Error = errorCode;
        }

        [Fact]
        public void ServerWithAuthorizatorDropsClientWhosePidCannotBeRead()
        {
            var name = "GarmeVan.Tests." + Guid.NewGuid().ToString("N");
            var authorizator = new Authorizator();
            using (var server = NetPipeServer.MessageServer(name, null, WellKnownPipeSecurities.World, authorizator))
            using (var client = NetPipeClient.MessageClient(name, "tests"))
            {
                server.Start();
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    return; // Windows hands out the pid: nothing to drop

                Assert.ThrowsAny<Exception>(() => client.Start(2000));
                RpcFixture.WaitUntil(() => authorizator.Error != 0);
                Assert.Empty(server.Connections);
            }
        }
    }
}
