using GarmeVan.Common.Contracts;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.HookApplicator;
using GarmeVan.Modules.Contracts.Logger;
using System;
using System.IO;

namespace GarmeVan.Modules.Hook
{

	public class NativeInterProcessHook : IDisposable
	{
		private readonly Hook<HookConfiguration> hook;
		private readonly ILogger logger;
		private readonly IRuntime runtime;
		private readonly SharedWindowDispatcher dispatcher;

		public NativeInterProcessHook(ILogger logger, IRuntime runtime, Boolean hookPrintDialogs)
		{
			this.logger = logger;
			this.runtime = runtime;
			this.dispatcher = KnownSharedDispatchers.UI("Hook");

			logger.Verbose($"HookPrintDialogs: {hookPrintDialogs}");
			hook = new Hook<HookConfiguration>(Path.Combine(Directory.GetCurrentDirectory(), "Process", StringResolver.GetString(-1889621903)), new HookConfiguration(dispatcher.WindowHandle, hookPrintDialogs), "GarmeVanHook");

			hook.ClientCrashedAndWontRestart += (int clientProcessId) =>
			{
				logger.Warn("Native people counter client crashed and won't restart in debug mode.");
				runtime.CurrentEmergencyMode = Common.Contracts.EmergencyMode.UnresponsiveModuleInDebugMode;
			};
		}

		public Boolean IsOperational => hook.IsOperational;

		/// <inheritdoc/>
		public void Dispose()
		{
			hook?.Dispose();
			dispatcher?.Dispose();
		}

		public IDisposable BeginEditConfiguration(out INativeInterProcessHookConfiguration configuration)
		{
			var result = hook.BeginEditConfiguration(out HookConfiguration currentConfiguration);

			configuration = currentConfiguration as INativeInterProcessHookConfiguration;
			return result;
		}
	}
}
