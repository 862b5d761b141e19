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
			object obj = this.syncRoot;
			lock (obj)
			{
				if (this.isClosed)
				{
					return;
				}
				this.isClosed = true;
			}
			Action onClosed = this.OnClosed;
			if (onClosed != null)
			{
				onClosed();
			}
			this.OnClosed = null;
		}
	}
}
