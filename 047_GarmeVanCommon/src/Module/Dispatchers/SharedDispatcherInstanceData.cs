/*
 * Runs a WPF Dispatcher loop on the holder's dedicated thread and shuts it down when the last
 * reference is released. Instances are shared per name and apartment flag through
 * GetOrCreateInstanceData.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;

namespace GarmeVan.Common.Module.Dispatchers {
	#region SharedDispatchers

	public partial class SharedDispatcherInstanceData
		: SharedDispatcherInstanceDataBase<SharedDispatcherInstanceData> {
		private Dispatcher _dispatcher;

		public static SharedDispatcherInstanceData GetOrCreateInstanceData(string name, bool isSTA, object usageHint) {
			return GetOrCreateInstanceData(
				csh => csh.Name == name && csh.IsSTA == isSTA,
				() => new SharedDispatcherInstanceData(name, isSTA),
				usageHint
			);
		}

		/// <summary>
		/// Runs on the new thread, so the Dispatcher created here belongs to it. The context is
		/// installed before the waiting constructor is signalled, and Run blocks until shutdown.
		/// </summary>
		protected override void ThreadProc(object initializedEvent) {
			_dispatcher = Dispatcher.CurrentDispatcher;
			SynchronizationContext = new DispatcherSynchronizationContext(_dispatcher);
			SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
			((ManualResetEventSlim)initializedEvent).Set();
			Dispatcher.Run();
		}

		protected override void OnDispose() {
			_dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
			_dispatcher = null;
			base.OnDispose();
		}
	}

	#endregion SharedDispatchers
}
