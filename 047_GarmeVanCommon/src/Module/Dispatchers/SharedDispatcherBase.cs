/*
 * Wraps a shared, reference-counted loop-thread holder so callers can queue work through it and
 * later drop their use with Dispose. A derived class hands over the holder through
 * OnPostConstruction, after which the Invoke and InvokeAsync overloads forward to it. Dispose
 * marks this wrapper finished and releases its reference, passing itself as the usage hint. Once
 * disposed, calls skip the callback and return default values or completed tasks.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.Common.Module.Dispatchers {
	public abstract class SharedDispatcherBase<TInstanceData> :
		ISharedDispatcher
		where TInstanceData : SharedDispatcherInstanceDataBase<TInstanceData> {

		/// <summary>
		/// Null until OnPostConstruction runs, and every forwarding member assumes it has been set.
		/// </summary>
		private TInstanceData _instanceData;
		private bool _disposed;

		private readonly string _intendedUsage;
		protected readonly object SyncRoot = new object();

		protected SharedDispatcherBase(string intendedUsage) {
			_intendedUsage = intendedUsage;
		}

		protected TInstanceData InstanceData => _instanceData;

		private void SetInstanceData(TInstanceData value) {
			_instanceData = value;
		}

		protected void OnPostConstruction(TInstanceData instanceData) {
			SetInstanceData(instanceData);
		}

		public string IntendedUsage => _intendedUsage;
		/// <summary>
		/// Returns null once this wrapper is disposed, even while the shared holder keeps running
		/// for other users.
		/// </summary>
		public SynchronizationContext SynchronizationContext {
			get {
				lock (SyncRoot) {
					if (_disposed) {
						return null;
					}

					return InstanceData.SynchronizationContext;
				}
			}
		}

		/// <summary>
		/// Only the first call acts: the flag and OnDispose run under SyncRoot, and the release
		/// happens after the lock is left. ReleaseRef throws unless this object is among the
		/// holder's usage hints.
		/// </summary>
		public void Dispose() {
			lock (SyncRoot) {
				if (_disposed) {
					return;
				}

				_disposed = true;
				OnDispose();
			}

			InstanceData.ReleaseRef(this);
		}

		protected virtual void OnDispose() {
		}

		public void Invoke(
			Action callback, string currentActionDescription = null,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0) {

			// After disposal the callback is dropped without running and without an error.
			if (_disposed) {
				return;
			}

			InstanceData.Invoke(callback, currentActionDescription, memberName, sourceFilePath, sourceLineNumber);
		}

		public TResult Invoke<TResult>(
			Func<TResult> callback, string currentActionDescription = null,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0) {

			if (_disposed) {
				return default;
			}

			return InstanceData.Invoke(callback, currentActionDescription, memberName, sourceFilePath, sourceLineNumber);
		}

		public Task InvokeAsync(
			Action callback, string currentActionDescription = null,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0) {

			if (_disposed) {
				return Task.CompletedTask;
			}

			return InstanceData.InvokeAsync(callback, currentActionDescription, memberName, sourceFilePath, sourceLineNumber);
		}

		public Task<TResult> InvokeAsync<TResult>(
			Func<TResult> callback, string currentActionDescription = null,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0) {

			if (_disposed) {
				return Task.FromResult<TResult>(default);
			}

			return InstanceData.InvokeAsync(callback, currentActionDescription, memberName, sourceFilePath, sourceLineNumber);
		}
	}
}
