/*
 * Ponger answers liveness pings from a pinger, which is either a remote one reached over a named
 * pipe through a MessageClient or an in-process Pinger started by StartSelfPinger. Each incoming
 * ping is fanned out to every registered PingableComponent: dispatchers, client connections of a
 * MessageServer, or custom components. A single Pong goes back only after all of them have
 * answered. A one-shot timer started with each ping raises PingTimeoutImminent with the components
 * still waiting if the answers are late. All mutable state is guarded by syncRoot, and Start or
 * StartSelfPinger must be called once before pings flow, with Stop returning the instance to the
 * unstarted state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using JsonRPC;
using JsonRPC.Exceptions;
using JsonRPC.Windows.NetPipes;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Configuration;
using Timer = System.Timers.Timer;
using System.Windows.Threading;
using System.IO;

namespace GarmeVan.Watchdog
{
    public class Ponger : IDisposable
    {
        /// <summary>
        /// Backing field for Current, created on the first read of that property.
        /// </summary>
        private static Ponger current;
        /// <summary>
        /// Registered components in registration order, read and changed only under syncRoot;
        /// PingComponents pings a snapshot of it.
        /// </summary>
        private readonly List<PingableComponent> components = new List<PingableComponent>();

        /// <summary>
        /// Set by Start and cleared by Stop; IsStarted is true while either this or selfPinger is
        /// non-null, so the two start modes exclude each other.
        /// </summary>
        private MessageClient messageClient;
        private Pinger selfPinger;
        /// <summary>
        /// One-shot timer created by both start paths and disposed by Stop; OnPingReceived sets its
        /// interval anew for every ping.
        /// </summary>
        private Timer timeoutTimer;
        private string name;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Backing delegates for the two events, replaced atomically by the custom accessors rather
        /// than under syncRoot.
        /// </summary>
        private PingTimeoutImminentEventHandler pingTimeoutImminent;
        private PingerNotReachableEventHandler pingerNotReachable;

        /// <summary>
        /// Runs once, on first use of the Ponger type. From then on every shared dispatcher created
        /// anywhere in the process is registered on Current as a pingable component.
        /// </summary>
        static Ponger()
        {
            SharedDispatcherInstanceData.Created += (instanceData) =>
            {
                Current.AddPingableDispatcher(instanceData);
            };
            SharedWindowDispatcherInstanceData.Created += (instanceData) =>
            {
                Current.AddPingableDispatcher(instanceData);
            };
        }

        public Ponger()
        {
        }

        public static Ponger Current
        {
            get { return current ?? (current = new Ponger()); }
        }

        public Pinger SelfPinger
        {
            get
            {
                lock (syncRoot)
                {
                    return selfPinger;
                }
            }
        }

        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        public bool IsStarted
        {
            get { lock (syncRoot) return messageClient != null || selfPinger != null; }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Lock-free subscribe: read the current delegate, build a combined one, and publish it
        /// only if the field still holds what was read; otherwise another thread changed it in
        /// between and the loop retries. Because delegates are immutable, a raiser that copied the
        /// field keeps a consistent list.
        /// </summary>
        public event PingTimeoutImminentEventHandler PingTimeoutImminent
        {
            add
            {
                PingTimeoutImminentEventHandler previous, combined;
                do
                {
                    previous = pingTimeoutImminent;

                    combined = (PingTimeoutImminentEventHandler)Delegate.Combine(previous, value);
                } while (!ReferenceEquals(Interlocked.CompareExchange(ref pingTimeoutImminent, combined, previous), previous));
            }

            remove
            {
                PingTimeoutImminentEventHandler previous, combined;
                do
                {
                    previous = pingTimeoutImminent;

                    combined = (PingTimeoutImminentEventHandler)Delegate.Remove(previous, value);
                } while (!ReferenceEquals(Interlocked.CompareExchange(ref pingTimeoutImminent, combined, previous), previous));
            }
        }

        /// <summary>
        /// Same compare-exchange retry pattern as PingTimeoutImminent, applied to the
        /// pingerNotReachable field.
        /// </summary>
        public event PingerNotReachableEventHandler PingerNotReachable
        {
            add
            {
                PingerNotReachableEventHandler previous, combined;
                do
                {
                    previous = pingerNotReachable;

                    combined = (PingerNotReachableEventHandler)Delegate.Combine(previous, value);
                } while (!ReferenceEquals(Interlocked.CompareExchange(ref pingerNotReachable, combined, previous), previous));
            }

            remove
            {
                PingerNotReachableEventHandler previous, combined;
                do
                {
                    previous = pingerNotReachable;

                    combined = (PingerNotReachableEventHandler)Delegate.Remove(previous, value);
                } while (!ReferenceEquals(Interlocked.CompareExchange(ref pingerNotReachable, combined, previous), previous));
            }
        }

        /// <summary>
        /// Throws if already started in either mode. The pinger name defaults to the current
        /// process id and is formatted into the pipe name, which also becomes Name. The call
        /// returns true once connected, and false after cleaning up through Stop. It holds syncRoot
        /// for the whole connection attempt, which in ConnectToPinger can wait a long time.
        /// </summary>
        public bool Start(string pingerName = null, bool pingerMustExist = true)
        {
            lock (syncRoot)
            {
                if (IsStarted)
                    throw new InvalidOperationException(StringResources.GetString(-1765360055));

                if (pingerName == null)
                {
                    using (Process process = Process.GetCurrentProcess())
                    {
                        pingerName = process.Id.ToString();
                    }
                }

                var pipeName = string.Format(StringResources.GetString(-1765359764), pingerName);

                Name = pipeName;

                this.messageClient = NetPipeClient.MessageClient(pipeName, StringResources.GetString(-1765360024));
                CreateTimeoutTimer();

                if (ConnectToPinger(pingerMustExist))
                {
                    // Start initial ping immediately
                    Pong();
                    return true;
                }

                // Not Started
                Stop();
                return false;
            }
        }

        /// <summary>
        /// The in-process Pinger delivers its pings to the same OnPingReceived used for remote
        /// pings, and Pong forwards answers back to it. The optional timedOut handler is attached
        /// before StartOnSelfPonger so no timeout raised after starting is missed.
        /// </summary>
        public Pinger StartSelfPinger(PingBehaviorConfig config, TimedOutEventHandler timedOut = null)
        {
            lock (syncRoot)
            {
                if (IsStarted)
                    throw new InvalidOperationException(StringResources.GetString(-1765360055));

                using (Process process = Process.GetCurrentProcess())
                {
                    Name = string.Format(StringResources.GetString(-1765360005), process.ProcessName, process.Id);
                }

                selfPinger = new Pinger(StringResources.GetString(-1765360238), true);

                selfPinger.PingReceived += new PingerPingReceivedEventHandler(OnPingReceived);
                if (timedOut != null)
                    selfPinger.TimedOut += timedOut;

                selfPinger.StartOnSelfPonger(config);

                CreateTimeoutTimer();

                return selfPinger;
            }
        }

        private void CreateTimeoutTimer()
        {
            // Disabled and not auto-resetting, so it fires at most once per Start call made in
            // OnPingReceived.
            timeoutTimer = new Timer
            {
                Enabled = false,
                AutoReset = false,
            };
            timeoutTimer.Elapsed += OnTimeoutTimerElapsed;
        }

        /// <summary>
        /// Runs on a timer thread. It raises PingTimeoutImminent only when at least one component
        /// is still waiting, copying the handler once so a concurrent unsubscribe cannot null it
        /// between check and call.
        /// </summary>
        private void OnTimeoutTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var pending = PendingPingableComponents;
            if (pending.Length > 0)
            {
                PingTimeoutImminentEventHandler handler = this.pingTimeoutImminent;
                if (handler != null)
                    handler(pending);
            }
        }

        /// <summary>
        /// Disposes the self pinger, pipe client and timer and nulls each, so IsStarted turns false
        /// and Start can be called again. Registered components are kept, so they are pinged again
        /// after a restart.
        /// </summary>
        public void Stop()
        {
            lock (syncRoot)
            {
                Pinger pinger = selfPinger;
                if (pinger != null)
                {
                    pinger.Dispose();
                }
                selfPinger = null;

                if (messageClient != null)
                {
                    messageClient.Dispose();
                }
                messageClient = null;

                if (timeoutTimer != null)
                {
                    timeoutTimer.Dispose();
                }
                timeoutTimer = null;
            }
        }

        /// <summary>
        /// The fixed description is wrapped in a lambda so both overloads build components the same
        /// way; the handler is attached before the component is added, so its first ping already
        /// reaches it.
        /// </summary>
        public PingableComponent AddPingableComponent(string description, PingReceivedEventHandler pingReceived = null)
        {
            lock (syncRoot)
            {
                var component = new PingableComponent(this, () => description);
                if (pingReceived != null)
                    component.PingReceived += pingReceived;
                components.Add(component);
                return component;
            }
        }

        public PingableComponent AddPingableComponent(Func<string> descriptionGetter, PingReceivedEventHandler pingReceived = null)
        {
            lock (syncRoot)
            {
                var component = new PingableComponent(this, descriptionGetter);
                if (pingReceived != null)
                    component.PingReceived += pingReceived;
                components.Add(component);
                return component;
            }
        }

        /// <summary>
        /// The description is built each time it is read, with a fallback when the dispatcher has
        /// no current action. The ping handler queues pong onto the dispatcher, so a blocked
        /// dispatcher leaves the component pending and it shows up in PingTimeoutImminent. If
        /// InvokeAsync reports the work was not invoked, or throws InvalidOperationException, pong
        /// is called directly so a stopped dispatcher does not hold back the overall Pong.
        /// </summary>
        public void AddPingableDispatcher(SharedDispatcherInstanceData instanceData)
        {
            var pingableComponent = AddPingableComponent(() =>
            {
                var currentActionDescription = string.IsNullOrEmpty(instanceData.CurrentActionDescription) ? StringResources.GetString(-1765359885) : instanceData.CurrentActionDescription;
                return StringResources.GetString(-1765360122) + instanceData.Name + StringResources.GetString(-1765360108) + currentActionDescription;
            }, async (pong) =>
            {
                try
                {
                    var invoked = await instanceData.InvokeAsync(() =>
                    {
                        pong();
                        return true;
                    }, null, StringResources.GetString(-1765359749), StringResources.GetString(-1765359969));
                    if (!invoked)
                        pong();
                }
                catch (InvalidOperationException)
                {
                    try
                    {
                        pong();
                    }
                    catch
                    {
                    }
                }
            });
            // The component is disposed together with the dispatcher's instance data.
            instanceData.Disposed += (disposedInstance) =>
            {
                pingableComponent.Dispose();
            };
        }

        /// <summary>
        /// Same scheme as the overload for shared dispatchers, differing only in the description
        /// prefix.
        /// </summary>
        public void AddPingableDispatcher(SharedWindowDispatcherInstanceData instanceData)
        {
            var pingableComponent = AddPingableComponent(() =>
            {
                var currentActionDescription = string.IsNullOrEmpty(instanceData.CurrentActionDescription) ? StringResources.GetString(-1765359885) : instanceData.CurrentActionDescription;
                return StringResources.GetString(-1765360101) + instanceData.Name + StringResources.GetString(-1765360108) + currentActionDescription;
            }, async (pong) =>
            {
                try
                {
                    var invoked = await instanceData.InvokeAsync(() =>
                    {
                        pong();
                        return true;
                    }, null, StringResources.GetString(-1765359749), StringResources.GetString(-1765359969));
                    if (!invoked)
                        pong();
                }
                catch (InvalidOperationException)
                {
                    try
                    {
                        pong();
                    }
                    catch
                    {
                    }
                }
            });
            instanceData.Disposed += (disposedInstance) =>
            {
                pingableComponent.Dispose();
            };
        }

        /// <summary>
        /// An empty work item is queued on the WPF dispatcher and pong runs after it completes,
        /// proving the dispatcher processed its queue. A null operation or a throwing InvokeAsync
        /// pongs at once. The await happens outside the lock because awaiting inside a lock
        /// statement is not allowed. A faulted or cancelled task still pongs.
        /// </summary>
        public void AddPingableDispatcher(Dispatcher dispatcher, string name)
        {
            var pingableComponent = AddPingableComponent(StringResources.GetString(-1765360122) + name, async (pong) =>
            {
                Task task = null;
                // Locking the dispatcher object orders this queueing against the ShutdownStarted
                // subscription below.
                lock (dispatcher)
                {
                    try
                    {
                        task = dispatcher.InvokeAsync(() => { })?.Task;
                        if (task == null)
                        {
                            pong();
                            return;
                        }
                    }
                    catch
                    {
                        pong();
                        return;
                    }
                }

                try
                {
                    await task;
                    pong();
                }
                catch
                {
                    pong();
                }
            });
            lock (dispatcher)
            {
                dispatcher.ShutdownStarted += ((sender, args) =>
                {
                    pingableComponent.Dispose();
                });
            }
        }

        /// <summary>
        /// Every client that connects later becomes its own pingable component.
        /// </summary>
        public void AddMessageServerAsPingable(MessageServer server) => server.ClientConnected += this.OnClientConnected;

        public void RemovePingableComponent(PingableComponent component)
        {
            lock (syncRoot)
                components.Remove(component);
        }

        /// <summary>
        /// Called for each new client connection. The description shows the connection id, its name
        /// (or a fallback when null) and its current action cut to 50 characters, so an
        /// 80-character action shows only its first 50. Pinging is delegated to connection.Ping,
        /// whose callback calls pong, and the component is disposed when the client disconnects.
        /// </summary>
        private void OnClientConnected(MessageServer server, ClientConnection connection)
        {
            var component = AddPingableComponent(() =>
            {
                var actionDescription = connection.CurrentActionDescription;
                if (actionDescription != null && actionDescription.Length > 50)
                    actionDescription = actionDescription.Substring(0, 50);

                var currentActionDescription = string.IsNullOrEmpty(actionDescription) ? StringResources.GetString(-1765359885) : actionDescription;
                return connection.Id + StringResources.GetString(-1765359825) + (connection.Name ?? StringResources.GetString(-1765360077)) + StringResources.GetString(-1765360061) +
                  currentActionDescription;
            }, (pong) => connection.Ping(() => pong()));

            connection.Disconnected += new ClientConnectionDisconnectedEventHandler(disconnected => component.Dispose());
        }

        /// <summary>
        /// When the pinger must exist, the first attempt uses a timeout of 10000. On failure
        /// PingerNotReachable(false) is raised and a second attempt uses int.MaxValue as timeout.
        /// Otherwise there is one attempt with 1000. Every success subscribes OnPingReceived on the
        /// proxy. Final failure raises PingerNotReachable(true) and returns false.
        /// </summary>
        private bool ConnectToPinger(bool pingerMustExist)
        {
            if (pingerMustExist)
            {
                if (messageClient.Start(10000, false))
                {
                    messageClient.GetProxy<IPinger>().PingReceived += new PingerPingReceivedEventHandler(OnPingReceived);
                    return true;
                }

                var notReachable = this.pingerNotReachable;
                if (notReachable != null)
                    notReachable(false);

                if (messageClient.Start(int.MaxValue, false))
                {
                    messageClient.GetProxy<IPinger>().PingReceived += new PingerPingReceivedEventHandler(OnPingReceived);
                    return true;
                }
            }
            else
            {
                if (messageClient.Start(1000, true))
                {
                    messageClient.GetProxy<IPinger>().PingReceived += new PingerPingReceivedEventHandler(OnPingReceived);
                    return true;
                }
            }

            var handler = this.pingerNotReachable;
            if (handler != null)
                handler(true);

            return false;
        }

        /// <summary>
        /// Stops the timer first so PingTimeoutImminent is not raised after all components
        /// answered. A pipe that is no longer connected is ignored rather than failing the answer.
        /// Whichever of the remote proxy and self pinger exists receives the Pong.
        /// </summary>
        private void Pong()
        {
            lock (syncRoot)
            {
                Timer timer = timeoutTimer;
                if (timer != null)
                    timer.Stop();

                try
                {
                    var proxy = messageClient?.GetProxy<IPinger>();
                    proxy?.Pong();
                }
                catch (NotConnectedRPCException)
                {
                }

                Pinger pinger = selfPinger;
                if (pinger != null)
                    pinger.Pong();
            }
        }

        /// <summary>
        /// With no components the Pong is sent at once and the timer is left alone.
        /// </summary>
        private void OnPingReceived(int timeout)
        {
            lock (syncRoot)
            {
                if (components.Count == 0)
                {
                    Pong();
                    return;
                }

                // The timeout is treated as seconds and converted to the timer's milliseconds. The
                // warning fires 5 s before the deadline for long timeouts and halfway for short
                // ones: timeout 30 gives max(15, 25) = 25, i.e. 25000 ms; timeout 6 gives max(3,
                // 1) = 3, i.e. 3000 ms.
                timeoutTimer.Interval = Math.Max(timeout / 2, timeout - 5) * 1000;
                timeoutTimer.Start();

                PingComponents();
            }
        }

        /// <summary>
        /// Called under syncRoot. It pings a snapshot, so components added or removed meanwhile do
        /// not change the count being waited for. Callbacks may arrive on any thread, so the
        /// counter is decremented atomically and whichever callback brings it to zero sends the
        /// single Pong; a callback run synchronously on this thread re-enters syncRoot without
        /// blocking.
        /// </summary>
        private void PingComponents()
        {
            var componentsToPing = components.ToArray();
            var remaining = componentsToPing.Length;

            // Also covers a call where the list emptied after OnPingReceived checked it, so a ping
            // is never left unanswered.
            if (remaining == 0)
            {
                Pong();
                return;
            }

            foreach (PingableComponent component in componentsToPing)
            {
                component.Ping(() =>
                {
                    if (Interlocked.Decrement(ref remaining) == 0)
                    {
                        Pong();
                    }
                });
            }
        }

        /// <summary>
        /// Components asked in the current round that have not yet called back; read by the timeout
        /// timer to build the PingTimeoutImminent argument.
        /// </summary>
        public PingableComponent[] PendingPingableComponents
        {
            get { lock (syncRoot) return components.Where((component) => component.IsWaitingForPong).ToArray(); }
        }

        /// <summary>
        /// Returns false for an empty path, a missing file, or any exception. The check runs in a
        /// separate AppDomain based on this domain's directory and is passed this assembly's simple
        /// name, so whatever the checker loads is unloaded with that domain. The
        /// PongerModuleChecker instance is created there and called across the domain boundary.
        /// </summary>
        internal static bool CheckHasPongerModule(string assemblyOrExeFilePath)
        {
            if (string.IsNullOrEmpty(assemblyOrExeFilePath) || !File.Exists(assemblyOrExeFilePath))
                return false;

            bool hasPongerModule = false;
            try
            {
                var appDomainSetup = new AppDomainSetup();
                appDomainSetup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
                appDomainSetup.ShadowCopyFiles = StringResources.GetString(-1765360223);

                var newDomain = AppDomain.CreateDomain(StringResources.GetString(-1765360202), null, appDomainSetup);

                try
                {
                    var checker = typeof(PongerModuleChecker);
                    var check = (PongerModuleChecker)newDomain.CreateInstanceAndUnwrap(
                        checker.Assembly.FullName, checker.FullName);

                    hasPongerModule = check.Check(assemblyOrExeFilePath, typeof(Ponger).Assembly.GetName().Name);

                }
                finally
                {
                    // Unloading sits in finally so the temporary domain is released even when the
                    // check throws.
                    AppDomain.Unload(newDomain);
                }
            }
            catch
            {
            }
            return hasPongerModule;
        }
    }
}
