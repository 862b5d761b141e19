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
				object obj = this.syncRoot;
				bool flag = false;
				try
				{
					System.Threading.Monitor.Enter(obj, ref flag);
					return this.host.IsOperational;
				}
				finally
				{
					if (flag)
					{
						System.Threading.Monitor.Exit(obj);
					}
				}
			}
		}

		public event InterProcessDllClientCrashedEventHandler ClientCrashed
		{
			add
			{
				InterProcessDllClientCrashedEventHandler interProcessDllClientCrashedEventHandler = this.clientCrashed;
				InterProcessDllClientCrashedEventHandler interProcessDllClientCrashedEventHandler2;
				do
				{
					interProcessDllClientCrashedEventHandler2 = interProcessDllClientCrashedEventHandler;
					InterProcessDllClientCrashedEventHandler value2 = (InterProcessDllClientCrashedEventHandler)Delegate.Combine(interProcessDllClientCrashedEventHandler2, value);
					interProcessDllClientCrashedEventHandler = Interlocked.CompareExchange<InterProcessDllClientCrashedEventHandler>(ref this.clientCrashed, value2, interProcessDllClientCrashedEventHandler2);
				}
				while (interProcessDllClientCrashedEventHandler != interProcessDllClientCrashedEventHandler2);
			}
			remove
			{
				InterProcessDllClientCrashedEventHandler interProcessDllClientCrashedEventHandler = this.clientCrashed;
				InterProcessDllClientCrashedEventHandler interProcessDllClientCrashedEventHandler2;
				do
				{
					interProcessDllClientCrashedEventHandler2 = interProcessDllClientCrashedEventHandler;
					InterProcessDllClientCrashedEventHandler value2 = (InterProcessDllClientCrashedEventHandler)Delegate.Remove(interProcessDllClientCrashedEventHandler2, value);
					interProcessDllClientCrashedEventHandler = Interlocked.CompareExchange<InterProcessDllClientCrashedEventHandler>(ref this.clientCrashed, value2, interProcessDllClientCrashedEventHandler2);
				}
				while (interProcessDllClientCrashedEventHandler != interProcessDllClientCrashedEventHandler2);
			}
		}

		public event InterProcessDllClientCrashedEventHandler ClientCrashedAndWontRestart
		{
			add
			{
				InterProcessDllClientCrashedEventHandler interProcessDllClientCrashedEventHandler = this.clientCrashedAndWontRestart;
				InterProcessDllClientCrashedEventHandler interProcessDllClientCrashedEventHandler2;
				do
				{
					interProcessDllClientCrashedEventHandler2 = interProcessDllClientCrashedEventHandler;
					InterProcessDllClientCrashedEventHandler value2 = (InterProcessDllClientCrashedEventHandler)Delegate.Combine(interProcessDllClientCrashedEventHandler2, value);
					interProcessDllClientCrashedEventHandler = Interlocked.CompareExchange<InterProcessDllClientCrashedEventHandler>(ref this.clientCrashedAndWontRestart, value2, interProcessDllClientCrashedEventHandler2);
				}
				while (interProcessDllClientCrashedEventHandler != interProcessDllClientCrashedEventHandler2);
			}
			remove
			{
				InterProcessDllClientCrashedEventHandler interProcessDllClientCrashedEventHandler = this.clientCrashedAndWontRestart;
				InterProcessDllClientCrashedEventHandler interProcessDllClientCrashedEventHandler2;
				do
				{
					interProcessDllClientCrashedEventHandler2 = interProcessDllClientCrashedEventHandler;
					InterProcessDllClientCrashedEventHandler value2 = (InterProcessDllClientCrashedEventHandler)Delegate.Remove(interProcessDllClientCrashedEventHandler2, value);
					interProcessDllClientCrashedEventHandler = Interlocked.CompareExchange<InterProcessDllClientCrashedEventHandler>(ref this.clientCrashedAndWontRestart, value2, interProcessDllClientCrashedEventHandler2);
				}
				while (interProcessDllClientCrashedEventHandler != interProcessDllClientCrashedEventHandler2);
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
			object obj = this.syncRoot;
			bool flag = false;
			try
			{
				System.Threading.Monitor.Enter(obj, ref flag);
				InterProcessDllHost dllHost = this.host;
				if (dllHost != null)
				{
					dllHost.WriteConfiguration();
				}
			}
			finally
			{
				if (flag)
				{
					System.Threading.Monitor.Exit(obj);
				}
			}
		}

		public IDisposable BeginEditConfiguration(out THookConfiguration configuration)
		{
			configuration = this.hookConfiguration;
			THookConfiguration thookConfiguration = this.hookConfiguration;
			return thookConfiguration.Lock();
		}

		public void Dispose()
		{
			object obj = this.syncRoot;
			bool flag = false;
			try
			{
				System.Threading.Monitor.Enter(obj, ref flag);
				InterProcessDllHost dllHost = this.host;
				if (dllHost != null)
				{
					dllHost.Dispose();
				}
				THookConfiguration thookConfiguration = this.hookConfiguration;
				if (thookConfiguration != null)
				{
					thookConfiguration.Dispose();
				}
			}
			finally
			{
				if (flag)
				{
					System.Threading.Monitor.Exit(obj);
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
