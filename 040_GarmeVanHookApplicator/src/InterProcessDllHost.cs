using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using GarmeVan.Common.Module;
using JsonRPC;
using JsonRPC.Windows.NetPipes;

namespace GarmeVan.HookApplicator
{
	/// <summary>
	/// Runs a native hook DLL in a helper process (the inter-process DLL client, rundll32 loading the DLL),
	/// keeps the hook configuration in a shared memory block named after the configuration and tells the
	/// helper of every change through <see cref="IInterProcessDllClient"/> on the pipe <see cref="MessageServerNames.Hook"/>.
	/// The helper is started again when it exits, unless a debugger is attached.
	/// </summary>
	public sealed class InterProcessDllHost : IDisposable
	{
		private readonly object syncRoot = new object();
		private readonly string rawHookDllFileName;
		private readonly IHookConfiguration configuration;
		private readonly MemoryMappedFile store;
		private readonly MessageServer server;
		private readonly string pipeName;
		private readonly DllClient client = new DllClient();
		private Process process;
		private bool disposed;

		public InterProcessDllHost(string rawHookDllFileName, IHookConfiguration configuration, string configurationName)
		{
			this.rawHookDllFileName = rawHookDllFileName;
			this.configuration = configuration;
			this.store = MemoryMappedFile.CreateOrOpen(configurationName, configuration.NativeStructureSize);
			this.pipeName = MessageServerNames.Hook(Guid.NewGuid());
			this.server = NetPipeServer.MessageServer(this.pipeName);
			this.server.Handler.RegisterInstance(this.client);
			this.server.Start();
			this.WriteConfiguration();
			this.StartClient();
		}

		public event InterProcessDllClientCrashedEventHandler ClientCrashed;

		public event InterProcessDllClientCrashedEventHandler ClientCrashedAndWontRestart;

		public bool IsOperational
		{
			get
			{
				lock (this.syncRoot)
				{
					try
					{
						return this.process != null && !this.process.HasExited;
					}
					catch (InvalidOperationException)
					{
						return false;
					}
				}
			}
		}

		public void WriteConfiguration()
		{
			lock (this.syncRoot)
			{
				if (this.disposed)
				{
					return;
				}

				using (var view = this.store.CreateViewStream(0, this.configuration.NativeStructureSize))
				using (var writer = new BinaryWriter(view))
				{
					this.configuration.Write(writer);
				}
			}

			this.client.OnConfigurationChanged();
		}

		private void StartClient()
		{
			var helper = new Process
			{
				StartInfo = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "rundll32.exe"), $"\"{this.rawHookDllFileName}\",Run {this.pipeName}")
				{
					UseShellExecute = false
				},
				EnableRaisingEvents = true
			};
			helper.Exited += (sender, e) => this.OnClientExited(helper);

			try
			{
				helper.Start();
				this.process = helper;
			}
			catch (System.ComponentModel.Win32Exception)
			{
				// No helper on this host: the hook is not operational.
				helper.Dispose();
			}
		}

		private void OnClientExited(Process helper)
		{
			int exitCode;
			try
			{
				exitCode = helper.ExitCode;
			}
			catch (InvalidOperationException)
			{
				exitCode = -1;
			}

			bool restart;
			lock (this.syncRoot)
			{
				if (this.disposed || helper != this.process)
				{
					return;
				}

				restart = !Debugger.IsAttached;
			}

			this.ClientCrashed?.Invoke(exitCode);

			if (!restart)
			{
				this.ClientCrashedAndWontRestart?.Invoke(exitCode);
				return;
			}

			lock (this.syncRoot)
			{
				if (!this.disposed)
				{
					this.StartClient();
				}
			}
		}

		public void Dispose()
		{
			lock (this.syncRoot)
			{
				if (this.disposed)
				{
					return;
				}

				this.disposed = true;
				try
				{
					if (this.process != null && !this.process.HasExited)
					{
						this.process.Kill();
					}
				}
				catch (InvalidOperationException)
				{
				}

				this.process?.Dispose();
				this.process = null;
			}

			this.server.Dispose();
			this.store.Dispose();
		}

		private sealed class DllClient : IInterProcessDllClient
		{
			public event VoidCallback ConfigurationChanged;

			public void OnConfigurationChanged()
			{
				this.ConfigurationChanged?.Invoke();
			}
		}
	}
}
