/*
 * Wraps a callback for data read back from the port together with a one-time close notification.
 * Close and Dispose both run OnClosed at most once, guarded by a lock around the closed flag.
 */
using System;

namespace GarmeVan.Plugin.Teltemex
{
	public class ReadBackHandler : IDisposable
	{
		
		private readonly Action<ReadBackHandler, string> onDataReceived;

		
		private bool isClosed;

		
		private readonly object syncRoot = new object();

		
		public Action OnClosed;

		
		public ReadBackHandler(Action<ReadBackHandler, string> onDataReceived)
		{
			this.onDataReceived = onDataReceived;
		}

		
		public void Dispose()
		{
			this.Close();
		}

		
		public void FireDataReceived(string data)
		{
			this.onDataReceived(this, data);
		}

		
		public void Close()
		{
			lock (this.syncRoot)
			{
				if (this.isClosed)
				{
					return;
				}
				this.isClosed = true;
			}
			// The callback is invoked outside the lock and then cleared, so a second Close returns
			// early without invoking it again.
			this.OnClosed?.Invoke();
			this.OnClosed = null;
		}
	}
}
