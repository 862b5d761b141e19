using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DryIoc;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Newtonsoft.Json;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;

namespace GarmeVan.Tests.Modules
{
    /// <summary>
    /// Builds the 006 modules as the runtime's container does (039 registers each module against its 048 contract as a
    /// singleton, with the logger of SetupLogger, its message server's handler, the configuration and the container itself).
    /// </summary>
    public sealed class ModulesHost : IDisposable
    {
        public readonly Container Container = new Container(rules => rules.WithoutThrowOnRegisteringDisposableTransient());
        public readonly MessageServer Server = NetPipeServer.MessageServer("GarmeVan.Tests." + Guid.NewGuid().ToString("N"));
        public readonly GarmeVan.Modules.Logger.Logger Logger;

        public ModulesHost(GarmeVanConfig config = null)
        {
            // The runtime's logger writes to the service's log pipe; here that client is never started.
            Logger = new GarmeVan.Modules.Logger.Logger(NetPipeClient.MessageClient("GarmeVan.Tests.NoService", "tests")) { CacheLogMessages = true };
            Container.RegisterInstance<ILogger>(Logger);
            Container.RegisterInstance<IMessageHandler>(Server.Handler);
            Container.RegisterInstance(Server);
            Container.RegisterInstance(config ?? new GarmeVanConfig());
            Container.RegisterInstance(new JsonSerializer());
            Container.Register<IEnvironment, GarmeVan.Modules.Environment.Environment>(Reuse.Singleton);
        }

        private static bool systemEventsWatcherStarted;

        /// <summary>
        /// The runtime's App starts the system events watcher before any module is made. Mono reports no interactive
        /// session, so Start refuses there (the host's edge): the watcher is marked started as Start would leave it.
        /// </summary>
        public static void StartSystemEventsWatcher()
        {
            lock (typeof(ModulesHost))
            {
                if (!systemEventsWatcherStarted && System.Environment.UserInteractive)
                    GarmeVan.Common.Module.SystemEventsWatcher.Start();
                else if (!systemEventsWatcherStarted)
                    typeof(GarmeVan.Common.Module.SystemEventsWatcher).GetField("_isStarted", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
                systemEventsWatcherStarted = true;
            }
        }

        public TContract Module<TContract, TModule>() where TModule : TContract
        {
            Container.Register<TContract, TModule>(Reuse.Singleton);
            return Container.Resolve<TContract>();
        }

        public void Dispose()
        {
            Container.Dispose();
            Server.Dispose();
            Logger.Dispose();
        }
    }

    /// <summary>A host object behind one of its contracts (the runtime, the content service): records calls, raises events.</summary>
    public class HostFake<T> : DispatchProxy where T : class
    {
        public readonly List<(string Name, object[] Args)> Calls = new List<(string, object[])>();
        public readonly Dictionary<string, object> Answers = new Dictionary<string, object>();
        private readonly Dictionary<string, Delegate> events = new Dictionary<string, Delegate>();

        public static HostFake<T> New(out T proxy)
        {
            proxy = Create<T, HostFake<T>>();
            return (HostFake<T>)(object)proxy;
        }

        public void Raise(string eventName, params object[] args)
        {
            Delegate handler;
            lock (events) events.TryGetValue(eventName, out handler);
            handler?.DynamicInvoke(args);
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            lock (events)
            {
                Calls.Add((method.Name, args));
                if (method.Name.StartsWith("add_"))
                    events[method.Name.Substring(4)] = Delegate.Combine(events.TryGetValue(method.Name.Substring(4), out var d) ? d : null, (Delegate)args[0]);
                else if (method.Name.StartsWith("remove_") && events.TryGetValue(method.Name.Substring(7), out var r))
                    events[method.Name.Substring(7)] = Delegate.Remove(r, (Delegate)args[0]);
                if (Answers.TryGetValue(method.Name, out var answer))
                    return answer;
            }
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
