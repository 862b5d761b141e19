using System;
using System.Runtime.InteropServices;
using System.Threading;

internal interface IIterable
{
	IIterator GetIterator();
}

internal interface IIterator
{
	bool MoveNext();

	object Current { get; }

	void Reset();
}

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void NativeVoidCallback();

internal interface IGenericIterable<T0> : IIterable
{
	IGenericIterator<T0> GetEnumerator();
}

internal interface IRestartable
{
	void Restart();
}

internal delegate void VoidCallback();

internal interface IGenericIterator<T0> : IIterator, IRestartable
{
	new T0 Current { get; }
}

namespace GarmeVan.HookApplicator
{
	public sealed class Hook<THookConfiguration> where THookConfiguration : IHookConfiguration
	{
		public Hook(string rawHookDllFileName, THookConfiguration configuration, string configurationName)
		{
			this.syncRoot = new object();
			this.hookConfiguration = configuration;
			this.hookConfiguration.ConfigurationChanged += new ConfigurationChangedEventHandler(this.OnConfigurationChanged);
			this.host = new InterProcessDllHost(rawHookDllFileName, configuration, configurationName);
			this.host.ClientCrashed += delegate(int exitCode)
			{
				InterProcessDllClientCrashedEventHandler handler = this.clientCrashed;
				if (handler != null)
				{
					handler(exitCode);
				}
			};
			this.host.ClientCrashedAndWontRestart += delegate(int exitCode)
			{
				InterProcessDllClientCrashedEventHandler handler = this.clientCrashedAndWontRestart;
				if (handler != null)
				{
					handler(exitCode);
				}
			};
		}

		public bool IsOperational
		{
			get
			{
				object lockObject = this.syncRoot;
				bool lockTaken = false;
				try
				{
					System.Threading.Monitor.Enter(lockObject, ref lockTaken);
					return this.host.IsOperational;
				}
				finally
				{
					if (lockTaken)
					{
						System.Threading.Monitor.Exit(lockObject);
					}
				}
			}
		}

		public event InterProcessDllClientCrashedEventHandler ClientCrashed
		{
			add
			{
				InterProcessDllClientCrashedEventHandler currentHandler = this.clientCrashed;
				InterProcessDllClientCrashedEventHandler previousHandler;
				do
				{
					previousHandler = currentHandler;
					InterProcessDllClientCrashedEventHandler updatedHandler = (InterProcessDllClientCrashedEventHandler)Delegate.Combine(previousHandler, value);
					currentHandler = Interlocked.CompareExchange<InterProcessDllClientCrashedEventHandler>(ref this.clientCrashed, updatedHandler, previousHandler);
				}
				while (currentHandler != previousHandler);
			}
			remove
			{
				InterProcessDllClientCrashedEventHandler currentHandler = this.clientCrashed;
				InterProcessDllClientCrashedEventHandler previousHandler;
				do
				{
					previousHandler = currentHandler;
					InterProcessDllClientCrashedEventHandler updatedHandler = (InterProcessDllClientCrashedEventHandler)Delegate.Remove(previousHandler, value);
					currentHandler = Interlocked.CompareExchange<InterProcessDllClientCrashedEventHandler>(ref this.clientCrashed, updatedHandler, previousHandler);
				}
				while (currentHandler != previousHandler);
			}
		}

		public event InterProcessDllClientCrashedEventHandler ClientCrashedAndWontRestart
		{
			add
			{
				InterProcessDllClientCrashedEventHandler currentHandler = this.clientCrashedAndWontRestart;
				InterProcessDllClientCrashedEventHandler previousHandler;
				do
				{
					previousHandler = currentHandler;
					InterProcessDllClientCrashedEventHandler updatedHandler = (InterProcessDllClientCrashedEventHandler)Delegate.Combine(previousHandler, value);
					currentHandler = Interlocked.CompareExchange<InterProcessDllClientCrashedEventHandler>(ref this.clientCrashedAndWontRestart, updatedHandler, previousHandler);
				}
				while (currentHandler != previousHandler);
			}
			remove
			{
				InterProcessDllClientCrashedEventHandler currentHandler = this.clientCrashedAndWontRestart;
				InterProcessDllClientCrashedEventHandler previousHandler;
				do
				{
					previousHandler = currentHandler;
					InterProcessDllClientCrashedEventHandler updatedHandler = (InterProcessDllClientCrashedEventHandler)Delegate.Remove(previousHandler, value);
					currentHandler = Interlocked.CompareExchange<InterProcessDllClientCrashedEventHandler>(ref this.clientCrashedAndWontRestart, updatedHandler, previousHandler);
				}
				while (currentHandler != previousHandler);
			}
		}

		private void OnClientCrashed(int exitCode)
		{
			InterProcessDllClientCrashedEventHandler handler = this.clientCrashed;
			if (handler != null)
			{
				handler(exitCode);
			}
		}

		private void OnClientCrashedAndWontRestart(int exitCode)
		{
			InterProcessDllClientCrashedEventHandler handler = this.clientCrashedAndWontRestart;
			if (handler != null)
			{
				handler(exitCode);
			}
		}

		private void OnConfigurationChanged(IHookConfiguration changedConfiguration)
		{
			object lockObject = this.syncRoot;
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(lockObject, ref lockTaken);
				InterProcessDllHost dllHost = this.host;
				if (dllHost != null)
				{
					dllHost.WriteConfiguration();
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(lockObject);
				}
			}
		}

		public IDisposable BeginEditConfiguration(out THookConfiguration configuration)
		{
			configuration = this.hookConfiguration;
			return this.hookConfiguration.Lock();
		}

		public void Dispose()
		{
			object lockObject = this.syncRoot;
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(lockObject, ref lockTaken);
				InterProcessDllHost dllHost = this.host;
				if (dllHost != null)
				{
					dllHost.Dispose();
				}
				THookConfiguration configuration = this.hookConfiguration;
				if (configuration != null)
				{
					configuration.Dispose();
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(lockObject);
				}
			}
		}

		private readonly THookConfiguration hookConfiguration;

		private readonly InterProcessDllHost host;

		private readonly object syncRoot;

		private InterProcessDllClientCrashedEventHandler clientCrashed;

		private InterProcessDllClientCrashedEventHandler clientCrashedAndWontRestart;
	}
}
