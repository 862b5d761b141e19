/*
 * Plain mutable record for one pinging application, holding the UTC time of its last ping (null
 * until it is set), a ping counter and an associated process, with no logic or locking of its own.
 */
using System;
using System.Diagnostics;

namespace Dralevio.Longinus.Client.Watchdog
{
	internal class k_PingingApp : IPingingApp
	{
		private DateTime? mr_LastPingUtc;
		private int mi_PingsSinceLastReset;
		private Process mk_Process;

		public DateTime? LastPingUtc
		{
			get { return mr_LastPingUtc; }
			set { mr_LastPingUtc = value; }
		}

		public Int32 Pings
		{
			get { return mi_PingsSinceLastReset; }
			set { mi_PingsSinceLastReset = value; }
		}

		public Process Process
		{
			get { return mk_Process; }
			set { mk_Process = value; }
		}
	}
}
