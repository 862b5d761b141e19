/*
 * Drives a device's lifecycle through a start/stop state machine. Start and Stop are forwarded to
 * the machine, and the machine's events pull in the subclass's OnStartInternalAsync and
 * OnStopInternalAsync tasks. Each state change is logged, sets the ready handler's flag whose task
 * Ready returns, and is raised again as StateChanged with the state translated to DeviceState.
 * Errors reported by subclasses pass through the machine and come back as a logged Error event.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Common;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Logger;
using System;
using System.Threading.Tasks;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

namespace GarmeVan.Modules.Devices
{
	public abstract class DeviceBaseRoot : RPCLifeTimeAwareInstance, IDevice, IRPCLifeTimeAwareInstance, IRPCInstance, IDisposable
	{
		protected DeviceBaseRoot(DeviceRegistrationData registrationData, IContainer container)
		{
			this.Container = container;
			this.Logger = container.Resolve<ILogger>(IfUnresolved.Throw);
			// Handlers are attached in the constructor, before any caller can reach Start, so no
			// transition goes unobserved.
			this.eventControlledAsyncStartAndStopStateMachine.Stopping += this.OnEcssmStopping;
			this.eventControlledAsyncStartAndStopStateMachine.Starting += this.OnEcssmStarting;
			this.eventControlledAsyncStartAndStopStateMachine.ErrorReceived += this.OnEcssmErrorReceived;
			this.eventControlledAsyncStartAndStopStateMachine.StateChanged += this.OnEcssmStateChanged;
			this.DeviceRegistrationData = registrationData;
		}

		private void OnEcssmStateChanged(StartStopStates state)
		{
			if (state == StartStopStates.Stopping)
			{
				this.Logger.Verbose("Device \"" + this.Name + "\" of type " + this.Type + " is stopping", null, LogType.Devices, null);
			}
			else if (state == StartStopStates.Started)
			{
				this.Logger.Debug("Device \"" + this.Name + "\" of type " + this.Type + " is ready", null, LogType.Devices, null);
			}
			else if (state == StartStopStates.Starting)
			{
				this.Logger.Verbose("Device \"" + this.Name + "\" of type " + this.Type + " is starting", null, LogType.Devices, null);
			}
			else if (state == StartStopStates.Stopped)
			{
				this.Logger.Debug("Device \"" + this.Name + "\" of type " + this.Type + " is stopped", null, LogType.Devices, null);
			}
			// Only Started counts as ready, so any other state clears the flag, including Stopping
			// and Error.
			this.readyTaskHandler.IsReady = (state == StartStopStates.Started);
			this.StateChanged?.Invoke(this, DeviceBaseRoot.ToDeviceState(state));
		}

		private void OnEcssmErrorReceived(Exception error)
		{
			// Only the exception message is logged. Subscribers to Error receive the full
			// exception.
			this.Logger.Error("Device \"" + this.Name + "\" of type " + this.Type + " reported error: " + error.Message, null, LogType.Devices, null);
			this.Error?.Invoke(this, error);
		}

		private void OnEcssmStarting(EventControlledAsyncStartAndStopStateMachine.AsyncEventArgs e)
		{
			// The subclass task is handed back to the machine through the event args rather than
			// awaited inside this void handler.
			e.Task = this.OnStartInternalAsync();
		}

		private void OnEcssmStopping(EventControlledAsyncStartAndStopStateMachine.AsyncEventArgs e)
		{
			e.Task = this.OnStopInternalAsync();
		}

		protected abstract Task OnStartInternalAsync();

		protected abstract Task OnStopInternalAsync();

		private static DeviceState ToDeviceState(StartStopStates startStopState)
		{
			switch (startStopState)
			{
			case StartStopStates.Stopped:
				return DeviceState.Stopped;
			case StartStopStates.Stopping:
				return DeviceState.Stopping;
			case StartStopStates.Starting:
				return DeviceState.Starting;
			case StartStopStates.Started:
				return DeviceState.Started;
			case StartStopStates.Error:
				return DeviceState.Error;
			default:
				// An unmapped state throws here, which also makes the State getter throw.
				throw new ArgumentOutOfRangeException();
			}
		}

		public string Name
		{
			get
			{
				return this.DeviceRegistrationData.Name;
			}
		}

		public string Type
		{
			get
			{
				return this.DeviceRegistrationData.Type;
			}
		}

		public DeviceRegistrationData DeviceRegistrationData { get; }

		public event DeviceStateEventHandler StateChanged;

		public event DeviceErrorEventHandler Error;

		public event ResetStoredDeviceDataEventHandler ResetStoredDeviceData;

		public DeviceState State
		{
			get
			{
				// Computed from the machine on each read and never cached, so it can differ
				// between two reads.
				return DeviceBaseRoot.ToDeviceState(this.eventControlledAsyncStartAndStopStateMachine.State);
			}
		}

		/// <summary>
		/// Virtual so subclasses can add work. With no subscribers, it does nothing.
		/// </summary>
		public virtual void TriggerResetStoredDeviceData()
		{
			this.ResetStoredDeviceData?.Invoke(this);
		}

		public Task Ready()
		{
			return this.readyTaskHandler.Task;
		}

		public Task Start()
		{
			return this.eventControlledAsyncStartAndStopStateMachine.Start();
		}

		public Task Stop()
		{
			return this.eventControlledAsyncStartAndStopStateMachine.Stop();
		}

		protected void ReportDeviceError(Exception exception)
		{
			// Blocks the calling thread until the machine has handled the error. GetResult
			// rethrows a failure as the original exception, not wrapped in an AggregateException.
			this.eventControlledAsyncStartAndStopStateMachine.ReportError(exception).GetAwaiter().GetResult();
		}

		public override void Dispose()
		{
			// Waits synchronously for the stop to finish before the base disposal runs.
			this.Stop().GetAwaiter().GetResult();
			base.Dispose();
		}

		protected readonly ILogger Logger;

		protected readonly IContainer Container;

		private readonly EventControlledAsyncStartAndStopStateMachine eventControlledAsyncStartAndStopStateMachine = new EventControlledAsyncStartAndStopStateMachine();

		private readonly ReadyTaskHandler readyTaskHandler = new ReadyTaskHandler();
	}
}
