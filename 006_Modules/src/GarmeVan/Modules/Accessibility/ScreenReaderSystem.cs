/*
 * Switches a screen-reader backend on and off and chooses which module drives it according to
 * ScreenReaderType, creating modules from the DryIoc container. The Enabled setter calls Start or
 * Stop on a start/stop state machine. The machine's Starting and Stopping events hand back tasks
 * that switch the audio playback device and start or stop the current dispatcher module. A type
 * change turns the reader off, drops the module and restores the earlier enabled state, so the
 * next start builds the module for the new type. One lock guards the type and dispatcher fields.
 */
using System;
using System.Threading.Tasks;
using DryIoc;
using GarmeVan.Common;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Accessibility;
using GarmeVan.Modules.Contracts.Audio;
using GarmeVan.ScreenReader;

namespace GarmeVan.Modules.Accessibility
{
    public class ScreenReaderSystem : IScreenReaderSystem, IDisposable
    {
        private readonly IContainer container;
        private readonly IAudio audio;
        /// <summary>
        /// Enabled is derived from this machine's state, and its Starting and Stopping events are
        /// wired up in the constructor.
        /// </summary>
        private readonly EventControlledAsyncStartAndStopStateMachine state = new EventControlledAsyncStartAndStopStateMachine();
        private readonly object sync = new object();
        private ScreenReaderType type = ScreenReaderType.GarmeVan;
        /// <summary>
        /// Created lazily by SelectDispatcher, and set to null when Type changes.
        /// </summary>
        private ModuleBase dispatcher;
        private bool automaticallySelectPlaybackDeviceWhenActivated;
        private string defaultPlaybackDeviceRegex;

        public event ScreenReaderValueChangedEventHandler<bool> EnabledChanged;

        public event ScreenReaderValueChangedEventHandler<ScreenReaderType> TypeChanged;

        public event ScreenReaderValueChangedEventHandler<SpeakSpeed> SpeakSpeedChanged;

        public ScreenReaderSystem(IContainer container, IAudio audio)
        {
            this.container = container;
            this.audio = audio;
            state.Starting += State_Starting;
            state.Stopping += State_Stopping;
        }

        public ScreenReaderType Type
        {
            get
            {
                lock (sync)
                {
                    return type;
                }
            }
            set
            {
                lock (sync)
                {
                    if (Type == value)
                    {
                        return;
                    }

                    // Remember the current state so that a reader which was on is switched back on
                    // under the new type. Starting then calls SelectDispatcher, which creates the
                    // matching module because the field was nulled here.
                    bool enabled = Enabled;

                    Enabled = false;
                    type = value;
                    dispatcher?.Dispose();
                    dispatcher = null;
                    Enabled = enabled;
                }

                TypeChanged?.Invoke(Type);
            }
        }

        /// <summary>
        /// Runs the Enabled setter on a thread-pool thread; the task completes once the setter
        /// returns.
        /// </summary>
        public Task SetEnabledAsync(bool enabled)
        {
            return Task.Run(() => Enabled = enabled);
        }

        public bool Enabled
        {
            // Reports true while the machine is starting or started, not only once it is fully
            // started.
            get => state.State != StartStopStates.Stopped && state.State != StartStopStates.Stopping;
            set
            {
                // Asking for the state the reader is already in does nothing and raises no
                // EnabledChanged.
                if (value == Enabled)
                {
                    return;
                }

                if (value)
                {
                    state.Start();
                }
                else
                {
                    state.Stop();
                }

                // The event passes Enabled read back after Start or Stop returns, not the
                // requested value.
                EnabledChanged?.Invoke(Enabled);
            }
        }

        public Task ChangeEnabledStateAsync(bool enabled)
        {
            return Task.Run(() => Enabled = enabled);
        }

        public bool AutomaticallySelectPlaybackDeviceWhenActivated
        {
            get => automaticallySelectPlaybackDeviceWhenActivated;
            set => automaticallySelectPlaybackDeviceWhenActivated = value;
        }

        public string DefaultPlaybackDeviceRegex
        {
            get => defaultPlaybackDeviceRegex;
            set => defaultPlaybackDeviceRegex = value;
        }

        public IScreenReader GarmeVan
        {
            get
            {
                // Gives null for every other type, because only the GarmeVan type maps to
                // ScreenReaderBridge, which makes the cast below valid.
                if (Type != ScreenReaderType.GarmeVan)
                {
                    return null;
                }

                lock (sync)
                {
                    // May create the bridge without starting it, so the controller can be reached
                    // while the reader is off.
                    SelectDispatcher();

                    return ((ScreenReaderBridge)dispatcher).Controller;
                }
            }
        }

        public SpeakSpeed SpeakSpeed
        {
            get
            {
                lock (sync)
                {
                    // Falls back to Normal when no bridge exists, for example under another type
                    // or before the first start.
                    return (dispatcher as ScreenReaderBridge)?.Controller.SpeakSpeed ?? SpeakSpeed.Normal;
                }
            }
            set
            {
                lock (sync)
                {
                    if (dispatcher is ScreenReaderBridge bridge)
                    {
                        bridge.Controller.SpeakSpeed = value;
                    }

                    // Raised even when no bridge exists, in which case the value is not stored
                    // anywhere.
                    SpeakSpeedChanged?.Invoke(value);
                }
            }
        }

        public void Dispose()
        {
            try
            {
                // Blocks until the stop finishes and ignores any failure, so the dispatcher is
                // still disposed.
                state.Stop().ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch { }

            lock (sync)
            {
                dispatcher?.Dispose();
            }
        }

        private ModuleBase SelectDispatcher()
        {
            lock (sync)
            {
                // Maps each type to a module class; Jaws and Jupiter share
                // DefaultWatchdogSettings, and an unknown value throws.
                Type type = this.type switch
                {
                    ScreenReaderType.Narrator => typeof(SpeechWatchdogSettings),
                    ScreenReaderType.Jaws or ScreenReaderType.Jupiter => typeof(DefaultWatchdogSettings),
                    ScreenReaderType.Hints => typeof(WatchdogConfigurator),
                    ScreenReaderType.GarmeVan => typeof(ScreenReaderBridge),
                    _ => throw new ArgumentOutOfRangeException(nameof(Type), this.type, null),
                };

                // An existing module of the right class is reused; otherwise a new one replaces
                // it.
                if (dispatcher == null || type != dispatcher.GetType())
                {
                    dispatcher = (ModuleBase)container.New(type, made: null, registrySharing: RegistrySharing.CloneButKeepCache);
                }

                return dispatcher;
            }
        }

        public void SwitchPlaybackDevice(bool useScreenReaderPlaybackDevice)
        {
            if (useScreenReaderPlaybackDevice)
            {
                // With no device pattern set, turning on leaves the playback device unchanged.
                if (string.IsNullOrWhiteSpace(DefaultPlaybackDeviceRegex))
                {
                    return;
                }
            }

            // True selects the first device matching the pattern, and false returns to the initial
            // playback device. If no device is found, nothing changes.
            IAudioDevice device = useScreenReaderPlaybackDevice ? audio.FindDeviceByFilter(DefaultPlaybackDeviceRegex, true, false) : audio.FindInitialPlaybackDevice();
            device?.SetAsDefault();
        }

        private void State_Stopping(EventControlledAsyncStartAndStopStateMachine.AsyncEventArgs eventArgs)
        {
            // The lambda returns StopAsync's task, so Task.Run unwraps it and the machine waits
            // for the module to stop. The device is switched back first.
            eventArgs.Task = Task.Run(() =>
            {
                SwitchPlaybackDevice(false);

                ModuleBase dispatcher = null;

                lock (sync)
                {
                    dispatcher = this.dispatcher;
                }

                return dispatcher?.StopAsync();
            });
        }

        private void State_Starting(EventControlledAsyncStartAndStopStateMachine.AsyncEventArgs eventArgs)
        {
            eventArgs.Task = Task.Run(() =>
            {
                // The device switch runs only when the option is on, and it happens before the
                // module starts.
                if (AutomaticallySelectPlaybackDeviceWhenActivated)
                {
                    SwitchPlaybackDevice(true);
                }

                SelectDispatcher()?.StartAsync();
            });
        }
    }
}
