/*
 * Keeps the magnifier settings (enabled, zoom factor, window visibility, window size) in this
 * process and mirrors them to a separate magnifier executable through a named-pipe JSON-RPC proxy.
 * Turning Enabled on starts that executable once under a watchdog. When the main process starts,
 * its handler opens the message client, gets the proxy and pushes the current settings. When the
 * watchdog finishes, the proxy and client are cleared. All shared fields are guarded by syncObj,
 * and mouse updates are sent through a 25 ms throttler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Module;
using GarmeVan.Configuration;
using GarmeVan.Magnifier;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Input;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.Devices;
using GarmeVan.Watchdog;
using JsonRPC;
using JsonRPC.Windows.NetPipes;

#nullable enable

namespace GarmeVan.Modules.Accessibility
{
    public partial class MagnificationSystem : IMagnification, IDisposable
    {
        private readonly Common.Contracts.Service.IGarmeVanServiceProcesses garmeVanServiceProcesses;
        private readonly object syncObj = new object();
        /// <summary>
        /// Both mouse forwarding paths, FireMousePositionChanged and Mouse_DataGenerated, go
        /// through this one throttler instance.
        /// </summary>
        private readonly Throttler mouseThrottler = new Throttler(TimeSpan.FromMilliseconds(25));

        private IDevices devices;
        private ILogger logger;
        private IWindows windows;
        private Watchdog.Watchdog? watchdog = null;
        /// <summary>
        /// Null until the watchdog reports the main magnifier process as started, and null again
        /// after the watchdog finishes. While it is null, the setters only store their values,
        /// which are pushed later when the process connects.
        /// </summary>
        private IMagnification? magnificationProxy = null;
        private MessageClient? messageClient = null;
        private bool enabled = false;
        private Mouse? mouse = null;
        private IMouse mouseModule;

        private bool showWindow = true;
        private float factor = 2f;
        private int windowSize = 500;

        public MagnificationSystem(
                Common.Contracts.Service.IGarmeVanServiceProcesses garmeVanServiceProcesses,
                IDevices devices,
                ILogger logger,
                IWindows windows,
                IMouse mouseModule,
                Configuration.GarmeVanConfig config)
        {
            this.garmeVanServiceProcesses = garmeVanServiceProcesses;
            this.devices = devices;
            this.logger = logger;
            this.windows = windows;
            this.mouseModule = mouseModule;

            // These config values replace the field defaults, so the first push to the magnifier
            // uses the configured settings.
            this.windowSize = (int)config.Accessibility.Magnifier.WindowSize;
            this.factor = (float)config.Accessibility.Magnifier.Factor;
            this.showWindow = config.Accessibility.Magnifier.UseWindow;
        }

        public event MagnificationValueChangedEventHandler<long>? WindowHandleChanged;
        public event MagnificationValueChangedEventHandler<bool>? EnabledChanged;
        public event MagnificationValueChangedEventHandler<float>? FactorChanged;
        public event MagnificationValueChangedEventHandler<bool>? ShowWindowChanged;
        public event MagnificationValueChangedEventHandler<int>? WindowSizeChanged;

        public bool Enabled
        {
            get { lock (syncObj) { return enabled; } }
            set
            {
                // Runs on every set to true, even if already enabled, and before the equality
                // check. It returns at once when a watchdog already exists, so at most one
                // magnifier process is started.
                if (value)
                {
                    StartMagnificationProcess();
                }

                lock (syncObj)
                {
                    // An unchanged value returns early, so no receiver change, no proxy call and
                    // no event happen.
                    if (enabled == value) return;

                    enabled = value;

                    if (value)
                    {
                        ConnectMouseReceiver();
                    }
                    else
                    {
                        DisconnectMouseReceiver();
                    }

                    // With no proxy yet, the new value is only stored here; the ProcessStarted
                    // handler sends it once the magnifier connects.
                    if (magnificationProxy != null)
                        magnificationProxy.Enabled = enabled;
                }

                // Raised after the lock is released, so handlers do not run while syncObj is held.
                EnabledChanged?.Invoke(enabled);
            }
        }

        public float Factor
        {
            get { lock (syncObj) { return factor; } }
            set
            {
                lock (syncObj)
                {
                    // Exact float comparison: any different value, however small the change, is
                    // stored, forwarded and announced.
                    if (factor == value) return;

                    factor = value;

                    if (magnificationProxy != null)
                        magnificationProxy.Factor = factor;
                }

                FactorChanged?.Invoke(factor);
            }
        }

        public bool ShowWindow
        {
            get { lock (syncObj) { return showWindow; } }
            set
            {
                lock (syncObj)
                {
                    if (showWindow == value) return;

                    showWindow = value;

                    if (magnificationProxy != null)
                        magnificationProxy.ShowWindow = showWindow;
                }

                ShowWindowChanged?.Invoke(showWindow);
            }
        }

        public int WindowSize
        {
            get { lock (syncObj) { return windowSize; } }
            set
            {
                lock (syncObj)
                {
                    if (windowSize == value) return;

                    windowSize = value;

                    if (magnificationProxy != null)
                        magnificationProxy.WindowSize = windowSize;
                }

                WindowSizeChanged?.Invoke(windowSize);
            }
        }

        /// <summary>
        /// The nullable coordinates are passed to the proxy unchanged.
        /// </summary>
        public void FireMousePositionChanged(int? x, int? y)
        {
            mouseThrottler.InvokeAsync(() =>
            {
                lock (syncObj)
                {
                    // Updates are dropped, not queued, while no magnifier process is connected.
                    if (magnificationProxy == null) return;
                    magnificationProxy.FireMousePositionChanged(x, y);
                }
            });
        }

        private void StartMagnificationProcess()
        {
            lock (syncObj)
            {
                // Keeps a single watchdog; the Finished handler sets it back to null, so a later
                // enable creates a new one.
                if (watchdog != null) return;

                watchdog = new Watchdog.Watchdog();
                watchdog.ProcessHelpers = ServiceProcessHelper.GetInstance(garmeVanServiceProcesses);

                watchdog.LogGenerated += (Common.Contracts.Logger.LogEntry entry) =>
                {
                    logger.WriteLog(entry);
                };

                // Clears the watchdog, proxy and client together, so setters stop forwarding and
                // the next enable starts from scratch. ObjectDisposedException raised during this
                // cleanup is ignored.
                watchdog.Finished += (bool successfully) =>
                {
                    try
                    {
                        lock (syncObj)
                        {
                            watchdog = null;
                            magnificationProxy = null;

                            messageClient?.Dispose();
                            messageClient = null;
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                };

                watchdog.ProcessStarted += (Process process, ProcessType processType) =>
                {
                    // Only the main process type opens the connection; other process types
                    // reported by the watchdog are ignored.
                    if (processType != ProcessType.Main) return;

                    lock (syncObj)
                    {
                        messageClient = NetPipeClient.MessageClient(MessageServerNames.Magnifier, "GarmeVan.Magnification.Ping");
                        messageClient.Start(30000, false);
                        magnificationProxy = messageClient.GetProxy<IMagnification>();
                        // For a nonzero handle, the magnifier window is set to top z-order with
                        // priority int.MaxValue - 1. Every handle, including 0, is still passed on
                        // through WindowHandleChanged.
                        magnificationProxy.WindowHandleChanged += (long handle) =>
                        {
                            if (handle != 0)
                            {
                                var window = windows.FindByHandle(handle);
                                window?.SetZOrderPreference(ZOrderPreference.Top, int.MaxValue - 1);
                            }

                            WindowHandleChanged?.Invoke(handle);
                        };

                        // Sends the stored settings to the new process in this order, with Enabled
                        // last after visibility, size and factor.
                        magnificationProxy.ShowWindow = showWindow;
                        magnificationProxy.WindowSize = windowSize;
                        magnificationProxy.Factor = factor;
                        magnificationProxy.Enabled = enabled;
                    }
                };
            }

            // The executable is expected in the same directory as the assembly containing this
            // class.
            string exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "GarmeVan.Magnifier.exe");
            // Runs the magnifier elevated with UI access, as a child process, with pings and
            // restarts allowed.
            var watchdogConfig = new WatchdogConfig
            {
                PingBehavior = new PingBehaviorConfig
                {
                    PingType = PingType.ConnectLayerSignalRPriorToExponentialBackOffLoop,
                    WaitTillPongerIsConnected = true
                },
                RunAs = new RunAsConfig
                {
                    Elevated = true,
                    UiAccess = true
                },
                Process = new ProcessConfig
                {
                    FilePath = exePath,
                    StartAsChildProcess = true
                },
                ExitBehavior = new ExitBehaviorConfig
                {
                    RestartBehavior = new RestartBehaviorConfig
                    {
                        AllowRestarts = true
                    }
                }
            };

            // All handlers are attached before Start is called, so the first ProcessStarted and
            // Finished events reach them.
            watchdog.Start(watchdogConfig);
        }

        private void DisconnectMouseReceiver()
        {
            lock (syncObj)
            {
                // Safe to call repeatedly; with no mouse attached it does nothing.
                if (mouse == null) return;

                mouse.DataGenerated -= Mouse_DataGenerated;
                mouse = null;
            }
        }

        /// <summary>
        /// Pointer events also update the mouse module position in pixels. Every event, pointer or
        /// not, queues a throttled update that sends null coordinates to the magnifier.
        /// </summary>
        private void Mouse_DataGenerated(ISensor sender, MouseInput e)
        {
            if (e.IsPointerEvent)
            {
                this.mouseModule.Position = new Unit2D(e.X, e.Y, UnitMode.Pixel, MonitorReference.None);
            }

            mouseThrottler.InvokeAsync(() =>
            {
                lock (syncObj)
                {
                    magnificationProxy?.FireMousePositionChanged(null, null);
                }
            });
        }

        /// <summary>
        /// Stops the watchdog, disposes the message client and detaches the mouse handler, all
        /// under syncObj.
        /// </summary>
        public void Dispose()
        {
            lock (syncObj)
            {
                watchdog?.Stop();

                messageClient?.Dispose();

                DisconnectMouseReceiver();
            }
        }
    }
}
