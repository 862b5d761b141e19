/*
 * Holds ping settings as plain properties with no validation. The constructor fills in defaults
 * that callers may overwrite afterwards. Nothing here checks that the second-based values are
 * positive or consistent with each other.
 */
using System;
using GarmeVan.Configuration;

namespace GarmeVan.Configuration
{
	public class PingBehaviorConfig
	{
		private long gracePeriodInSeconds;
		private long intervalInSeconds;
		private String name;
		private long pingTimeOutInSeconds;
		private PingType pingType;
		private bool terminateOnTimeout;
		private bool waitTillPongerIsConnected;

		/// <summary>
		/// Defaults are: terminate on timeout, a 60-second grace period, a 30-second interval, a
		/// 30-second timeout, no name, no waiting for the ponger, and PingType.Auto.
		/// </summary>
		public PingBehaviorConfig() : base()
		{
			this.TerminateOnTimeout = true;
			this.GracePeriodInSeconds = 60L;
			this.IntervalInSeconds = 30L;
			this.PingTimeOutInSeconds = 30L;
			// Null, not empty, so consumers reading Name must handle a missing value.
			this.Name = null;
			this.WaitTillPongerIsConnected = false;
			this.PingType = PingType.Auto;
		}

		public long GracePeriodInSeconds
		{
			get
			{
				return this.gracePeriodInSeconds;
			}
			set
			{
				this.gracePeriodInSeconds = value;
			}
		}
		public long IntervalInSeconds
		{
			get
			{
				return this.intervalInSeconds;
			}
			set
			{
				this.intervalInSeconds = value;
			}
		}
		public String Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		public long PingTimeOutInSeconds
		{
			get
			{
				return this.pingTimeOutInSeconds;
			}
			set
			{
				this.pingTimeOutInSeconds = value;
			}
		}
		public PingType PingType
		{
			get
			{
				return this.pingType;
			}
			set
			{
				this.pingType = value;
			}
		}
		public bool TerminateOnTimeout
		{
			get
			{
				return this.terminateOnTimeout;
			}
			set
			{
				this.terminateOnTimeout = value;
			}
		}
		public bool WaitTillPongerIsConnected
		{
			get
			{
				return this.waitTillPongerIsConnected;
			}
			set
			{
				this.waitTillPongerIsConnected = value;
			}
		}
	}

}
