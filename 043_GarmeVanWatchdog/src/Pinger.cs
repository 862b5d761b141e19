using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Timers;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Microsoft.Win32;
using GarmeVan.Common.Module;
using GarmeVan.Configuration;

namespace GarmeVan.Watchdog
{
	/// <summary>
	/// Pinger instance is the pinger part for all other processes which sign up to
	/// be called by a ping.
	/// It operates on dedicated server component on the machine, where a number of processes can sign up for
	/// them to be supervisdes by this pinger.
	/// A ping from the server means the management instance is trying to ping the instance.
	/// The pinger is going to prupt out missing pings after a specific timeout set in its configuration.
	/// This indicates that the instance is likely to be unstale.
	/// </summary>
	public class Pinger : IPinger, IDisposable
	{
		public const string PingerMessageServerNameFormat = "Pinger.{0}";

		private readonly object monitorSync = new object();
		private readonly bool autoSuspend;

		private string name;
		private PingBehaviorConfig config;
		private bool isTimeoutPinging;
		private MessageServer pingerMessageServer;
		private Timer pongTimer;
		private bool isSuspended;
		private bool wasActiveBeforeSuspend;

		/// <summary>
		/// Constructor for this pinger.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="autoSuspend"></param>
		public Pinger(string name = null, bool autoSuspend = true)
		{
			// Create a special named message server over the pinger
			this.name = name;
			this.autoSuspend = autoSuspend;

			if (autoSuspend == true)
			{ 
				if (Environment.UserInteractive)
				{
					SystemEventsWatcher.PowerModeChanged += GarmeVanPowerWatcher_PowerModeChanged;
				}
			}
		}

		/// <summary>
		/// Name
		/// </summary>
		public string Name
		{
			get => name;
			set => name = value;
		}

		/// <summary>
		/// Event pushed when a ping is received.
		/// </summary>
		public event PingerPingReceivedEventHandler PingReceived;

		/// <summary>
		/// Event pushed when the tos set in the config is uip and a timout occurs on the ping
		/// </summary>
		public event TimedOutEventHandler TimedOut;

		/// <summary>
		/// Event pushed when a pong is received
		/// </summary>
		public event PongReceivedEventHandler PongReceived;

		/// <summary>
		/// Event pushed when the pongerdisconnected
		/// </summary>
		public event PongerDisconnectedEventHandler PongerDisconnected;

		/// <summary>
		/// Disposes the pinger instance and also quits the connected pinger message server
		/// </summary>
		public void Dispose()
		{
			if (autoSuspend == true)
			{
				if (Environment.UserInteractive)
				{
					SystemEventsWatcher.PowerModeChanged -= GarmeVanPowerWatcher_PowerModeChanged;
				}
			}

			Stop();
		}

		/// <summary>
		/// Force the ping to bee seen timedout
		/// </summary>
		public void ForcePingTimeout()
		{
			isTimeoutPinging = false;

			lock (monitorSync)
			{
				pongTimer.Stop();
			}

			// Act as this is a timeout
			TimedOut?.Invoke(this);
		}

		/// <summary>
		/// Pong received from the pinger message server. Ends the pending ping and
		/// restarts the timer for the next interval.
		/// </summary>
		public void Pong()
		{
			if (isTimeoutPinging == false)
			{
				return;
			}
			isTimeoutPinging = false;

			PongReceived?.Invoke(this);

			lock (monitorSync)
			{
				pongTimer.Stop();
				pongTimer.Elapsed -= Interval_Elapsed;

				pongTimer.Interval = config.IntervalInSeconds * 1000;
				pongTimer.Elapsed += GracePeriod_Elapsed;
				pongTimer.Start();
			}
		}

		/// <summary>
		/// Startr the pinger for external watchdog, provided over an IPC channel, the name
		/// or the pinger instance.
		/// </summary>
		/// <param name="config">Configuration for the pinging behvior</param>
		/// <param name="process">The process which is going to be pinged</param>
		public void Start(PingBehaviorConfig config, Process process = null, IClientConnectionAuthorizator authorizator = null)
		{
			lock (monitorSync)
			{
				StartValidation(config, process, authorizator);
				StartPongTimer(config);
			}
		}

		private void StartValidation(PingBehaviorConfig config, Process process, IClientConnectionAuthorizator authorizator)
		{
			// Must have either the process to pinger or instance name
			var thepingerName = config.Name;
			if (thepingerName == null)
			{
				if (process == null) throw new ArgumentNullException(nameof(process));
			}
			if (thepingerName == null) thepingerName = process.Id.ToString();

			var pipeServerName = string.Format(PingerMessageServerNameFormat, thepingerName);
			pingerMessageServer = NetPipeServer.MessageServer(
				pipeServerName,
				null,
				authorizator != null ? WellKnownPipeSecurities.World : WellKnownPipeSecurities.Normal,
				authorizator
				);
			pingerMessageServer.ClientDisconnected += ClientConnection_MessageServerClientDisconnected;
			if (config.WaitTillPongerIsConnected)
			{
				pingerMessageServer.ClientConnected += PingerMessageServer_ClientConnected;
			}

			pingerMessageServer.Handler.RegisterInstance(this);
			Ponger.Current.AddMessageServerAsPingable(pingerMessageServer);
			pingerMessageServer.Start();
		}

		private void ClientConnection_MessageServerClientDisconnected(MessageServer owner, ClientConnection clientConnection)
		{
			// Pinging disconnection
			PongerDisconnected?.Invoke();
		}

		/// <summary>
		/// Starts just on the self pong without lacking of external connections
		/// </summary>
		internal void StartOnSelfPonger(PingBehaviorConfig config)
		{
			StartPongTimer(config);
		}

		private void StartPongTimer(PingBehaviorConfig config)
		{
			this.config = config;

			lock (monitorSync)
			{
				pongTimer = new Timer
				{
					AutoReset = false,
					Interval = (config.GracePeriodInSeconds == 0 ? config.IntervalInSeconds : config.GracePeriodInSeconds) * 1000
				};
				pongTimer.Elapsed += GracePeriod_Elapsed;
				if (!config.WaitTillPongerIsConnected || (pingerMessageServer == null))
				{
					pongTimer.Start();
				}
			}
		}

		/// <summary>
		/// Handle connection client from the messageserver delegated by the connect method of the message
		/// server instance.
		/// </summary>
		private void PingerMessageServer_ClientConnected(MessageServer sender, ClientConnection clientConnection)
		{
			// At first, get informed from the client connection being done to restart the pong once
			// active connection is established
			lock (monitorSync)
			{
				pingerMessageServer.ClientConnected -= PingerMessageServer_ClientConnected;

				pongTimer?.Start();
			}
		}

		/// <summary>
		/// Stop the pinger from pinging.
		/// </summary>
		public void Stop()
		{
			pingerMessageServer?.Dispose();

			lock (monitorSync)
			{
				// After disconnection all pings are retested
				pingerMessageServer = null;
				isTimeoutPinging = false;

				pongTimer?.Dispose();
				pongTimer = null;
			}
		}

		/// <summary>
		/// Interval elapsed, the ping is sent and the pong is awaited within the ping timeout.
		/// </summary>
		private void GracePeriod_Elapsed(object sender, ElapsedEventArgs e)
		{
			lock (monitorSync)
			{
				// Controlled stop
				if (pongTimer == null)
				{
					return;
				}

				// Start timeout
				pongTimer.Elapsed -= GracePeriod_Elapsed;
				pongTimer.Interval = config.PingTimeOutInSeconds * 1000;
				pongTimer.Elapsed += Interval_Elapsed;
				pongTimer.Start();

				isTimeoutPinging = true;
			}
			PingReceived?.Invoke((int)config.PingTimeOutInSeconds);
		}

		/// <summary>
		/// Elapsed means the tiemout occurred and the test is missing.
		/// </summary>
		private void Interval_Elapsed(object sender, ElapsedEventArgs e)
		{
			lock (monitorSync)
			{
				// Controlled stop, disposed, leave
				if (pongTimer == null)
				{
					return;
				}
			}

			// No more pinging pending
			TimedOut?.Invoke(this);
		}

		#region Power events

		/// <summary>
		/// Event handling for power state changes.
		/// Suspends the pinger on suspend and resumes it on resume.
		/// </summary>
		private void GarmeVanPowerWatcher_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
			switch (e.Mode)
			{
				case PowerModes.Resume:
					Task.Run(() => IsSuspended = false);
					break;
				case PowerModes.Suspend:
					Task.Run(() => IsSuspended = true);
					break;
			}
		}

		/// <summary>
		/// Suspends the pinger by pausing its timer
		/// </summary>
		public bool IsSuspended
		{
			get
			{
				lock (monitorSync)
				{
					return isSuspended;
				}
			}
			set
			{
				lock (monitorSync)
				{
					if (isSuspended == value)
					{
						return;
					}

					isSuspended = value;
					if (isSuspended == true)
					{
						wasActiveBeforeSuspend = pongTimer == null || pongTimer.Enabled == true;
						pongTimer?.Stop();
					}
					else if (pongTimer != null)
					{
						pongTimer.Enabled = wasActiveBeforeSuspend;
					}
				}
			}
		}


		#endregion
	}
}
