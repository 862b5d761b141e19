/*
 * Acts as the host lifetime when the process runs as a Windows service, forwarding shutdown,
 * power, session-change and one custom command from the Service Control Manager to a
 * MachineService. The constructors opt into these notifications before the service is run,
 * including one accepted-command bit that ServiceBase has no property for and that is reached
 * through its private field by reflection. WindowsIsShuttingDown is shared state: once shutdown
 * handling starts, later shutdowns return at once and power events are no longer forwarded.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Common;
using System;
using System.Reflection;
using System.ServiceProcess;
using ILogger = Dralevio.Framework.Diagnostic.ILogger;
using LoggerFactory = Dralevio.Framework.Diagnostic.LoggerFactory;
using ILoggerFactory = Microsoft.Extensions.Logging.ILoggerFactory;

namespace GarmeVan.Remote.Client;

internal class SkoWindowsServiceLifetime : WindowsServiceLifetime
    {
        private static readonly ILogger Log;
        /// <summary>
        /// Resolved once in the static constructor; if ServiceBase has no such field the type fails
        /// to initialize with PlatformNotSupportedException, so no instance exists without it.
        /// </summary>
        private static readonly FieldInfo mk_AcceptedCommandInfo;

        private readonly MachineService machineService;

        static SkoWindowsServiceLifetime()
        {
            var factory = LoggerFactory.Default;

            Log = factory.Create(nameof(SkoWindowsServiceLifetime));

            mk_AcceptedCommandInfo = typeof(ServiceBase).GetField("_acceptedCommands", BindingFlags.NonPublic | BindingFlags.Instance)
                                   ?? throw new PlatformNotSupportedException();
        }

        public SkoWindowsServiceLifetime(MachineService machineService, IHostEnvironment environment, IHostApplicationLifetime applicationLifetime, ILoggerFactory loggerFactory, IOptions<HostOptions> optionsAccessor)
            : base(environment, applicationLifetime, loggerFactory, optionsAccessor)
        {
            this.machineService = machineService;

            // Notifications are opted into here, in the constructor, so the commands are accepted
            // from the moment the base class runs the service.
            SetAcceptedCommand();
            Log.Info("Created.");
        }

        public SkoWindowsServiceLifetime(MachineService machineService, IHostEnvironment environment, IHostApplicationLifetime applicationLifetime, ILoggerFactory loggerFactory, IOptions<HostOptions> optionsAccessor, IOptions<WindowsServiceLifetimeOptions> windowsServiceOptionsAccessor)
            : base(environment, applicationLifetime, loggerFactory, optionsAccessor, windowsServiceOptionsAccessor)
        {
            this.machineService = machineService;

            SetAcceptedCommand();
            Log.Info("Created.");
        }

        protected override void OnShutdown()
        {
            Log.Info("On shutdown event received");

            // Shutdown can arrive more than once, for example from the Service Control Manager and
            // again through custom command 15; the flag lets only the first call notify the
            // machine service and stop.
            if (WindowsIsShuttingDown)
            {
                return;
            }

            // The machine service is told before the flag is set and before Stop, so it handles
            // shutdown while the service is still running.
            machineService.OnShutdown();

            WindowsIsShuttingDown = true;

            Stop();
        }

        //
        // Summary:
        //     Executes when the Service Control Manager (SCM) passes notification of a power
        //     management event to a service.
        //
        // Parameters:
        //   powerStatus:
        //     An identifier associated with the event.
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            Log.Info($"Power event {powerStatus} received");

            // Once shutdown has begun, power events are acknowledged but not forwarded.
            if (WindowsIsShuttingDown)
            {
                return true;
            }

            // Both resume kinds map to SleepState and Suspend to SleepStateQuery; any other
            // status, such as BatteryLow, yields null and is only logged.
            var powerEvent = powerStatus switch
            {
                PowerBroadcastStatus.ResumeCritical  => e_SystemActivityEvent.SleepState,
                PowerBroadcastStatus.Suspend         => e_SystemActivityEvent.SleepStateQuery,
                PowerBroadcastStatus.ResumeAutomatic => e_SystemActivityEvent.SleepState,
                _ => default(e_SystemActivityEvent?)
            };

            if (powerEvent == null)
            {
                return true;
            }

            machineService.OnPowerEvent(powerEvent.Value);

            // True is returned whether or not the event was forwarded.
            return true;
        }

        //
        // Summary:
        //     Executes when the Service Control Manager (SCM) passes notification of a session
        //     change event to a service.
        //
        // Parameters:
        //   changeDescription:
        //     The session change event that occurred.
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            Log.Info("Session changed event {0} received", changeDescription.Reason);

            machineService.OnSessionChange(changeDescription);
        }

        protected override void OnCustomCommand(int ai_Command)
        {
            Log.Info($"Custom command {ai_Command} received");

            // Custom command 15 takes the same path as a shutdown notification; any other code is
            // only logged.
            if (ai_Command == 15)
            {
                OnShutdown();
            }
        }

        /// <summary>
        /// Each Can* setter adds its command to the set the service accepts; CanPreShutdown goes
        /// through the reflection-based property below.
        /// </summary>
        private void SetAcceptedCommand()
        {
            CanStop = true;
            Log.Info("CanStop.");
            CanShutdown = true;
            Log.Info("CanShutdown.");
            CanHandlePowerEvent = true;
            Log.Info("CanHandlePowerEvent.");
            CanHandleSessionChangeEvent = true;
            Log.Info("CanHandleSessionChangeEvent.");
            CanPreShutdown = true;
            Log.Info("CanPreShutdown.");
        }

        protected int AcceptedCommands
        {
            get
            {
                if (mk_AcceptedCommandInfo == null)
                {
                    throw new InvalidOperationException("Cannot access the service proprty 'accepted commands'.");
                }

                // Reads the private accepted-commands bit mask of this instance; the field holds
                // an int, hence the cast.
                var lk_AcceptedCommandsValue = mk_AcceptedCommandInfo.GetValue(this);

                if (lk_AcceptedCommandsValue == null)
                {
                    throw new InvalidOperationException("Accepted command method returns no value.");
                }

                return (int)lk_AcceptedCommandsValue;
            }
            set
            {
                if (mk_AcceptedCommandInfo == null)
                {
                    throw new InvalidOperationException("Cannot access the service proprty 'accepted commands'.");
                }

                mk_AcceptedCommandInfo.SetValue(this, value);
            }
        }

        private bool CanPreShutdown
        {
            set
            {
                var li_AcceptedCommands = AcceptedCommands;
                var lb_SetProperty = value;
                // Bit 256 of the mask records this command; for example, with a mask of 5 the bit
                // is clear, so setting true writes 261, and setting true again returns early
                // without writing.
                var lb_HasProperty = (li_AcceptedCommands & 256) != 0;

                if (lb_SetProperty == lb_HasProperty)
                {
                    return;
                }

                if (lb_SetProperty)
                {
                    li_AcceptedCommands |= 256;
                }
                else
                {
                    li_AcceptedCommands &= ~256;
                }

                AcceptedCommands = li_AcceptedCommands;
            }
        }

        /// <summary>
        /// Set only by OnShutdown and readable within the assembly.
        /// </summary>
        internal bool WindowsIsShuttingDown { get; private set; }
    }
