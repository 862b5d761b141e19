/*
 * Keeps a named worker thread with a message loop and a reference count, and queues callbacks onto
 * that thread. The constructor starts the thread and blocks until the derived ThreadProc installs
 * a SynchronizationContext. Invoke then runs callbacks synchronously and InvokeAsync posts them,
 * each recording a description of the running action. The generic subclass keeps a static registry
 * per type: GetOrCreateInstanceData reuses a live matching instance or creates one, and ReleaseRef
 * disposes it when the last usage hint is removed, which raises Disposed and drops it from the
 * registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.Common.Module.Dispatchers {

	#region SharedDispatchers

	public abstract class SharedDispatcherInstanceDataBase {

		private string _currentActionDescription;

		public readonly string Name;
		public readonly string InternalName;
		public readonly bool IsSTA;

		/// <summary>
		/// Holds the description of the callback now running on the loop thread. Each invoke path
		/// saves and restores it, so nested calls report the innermost action.
		/// </summary>
		public string CurrentActionDescription {
			get => _currentActionDescription;
			private set => _currentActionDescription = value;
		}

		private SynchronizationContext _syncContext;
		private Thread _thread;
		private bool _disposed;

		public SynchronizationContext SynchronizationContext {
			get => _syncContext;
			protected set => _syncContext = value;
		}
		public Thread Thread {
			get => _thread;
			protected set => _thread = value;
		}
		/// <summary>
		/// True on any thread other than the loop thread; Invoke uses it to run inline when already
		/// on that thread.
		/// </summary>
		public bool IsInvokeRequired => Thread.CurrentThread != Thread;
		protected bool IsDisposed => _disposed;

		protected readonly object SyncRoot = new object();
		private readonly List<object> _refs = new List<object>();

		protected SharedDispatcherInstanceDataBase(string name, string internalName, bool isSTA) {

			Name = name;
			InternalName = internalName;
			IsSTA = isSTA;
			InitializeAndRunLoop(isSTA);
		}

		private void SetDisposed(bool value) {
			_disposed = value;
		}

		#region SharedDispatcherInstanceDataBase

		public void Invoke(
			Action callback, string currentActionDescription = null,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0) {

			// A missing description is built from the caller info, for example "Queued On
			// C:\src\Foo.cs:12 (Load)".
			currentActionDescription =
				currentActionDescription ??
				$"Queued On {sourceFilePath}:{sourceLineNumber} ({memberName})";

			Invoke<object>(() => {
				callback();
				return null;
			},
			currentActionDescription,
			nameof(Invoke), nameof(SharedDispatcherInstanceDataBase), 45);
		}

		public Task InvokeAsync(
			Action callback, string currentActionDescription = null,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0) {

			currentActionDescription =
				currentActionDescription ??
				$"Queued On {sourceFilePath}:{sourceLineNumber} ({memberName})";

			return InvokeAsync<object>(() => {
				callback();
				return null;
			},
			currentActionDescription,
			nameof(InvokeAsync), nameof(SharedDispatcherInstanceDataBase), 73);
		}

		public Task<TResult> InvokeAsync<TResult>(
			Func<TResult> callback, string currentActionDescription = null,
			[CallerMemberName] string memberName = "",
			[CallerFilePath] string sourceFilePath = "",
			[CallerLineNumber] int sourceLineNumber = 0) {

			currentActionDescription =
				currentActionDescription ??
				$"Queued On {sourceFilePath}:{sourceLineNumber} ({memberName})";
			var tcs = new TaskCompletionSource<TResult>();

			// Always posts, even from the loop thread, so the callback runs later and the task
			// completes then. Exceptions come back wrapped in InvalidOperationException naming the
			// action and thread.
			SynchronizationContext.Post(_ => {
				string previousActionDescription = CurrentActionDescription;
				CurrentActionDescription = currentActionDescription;
				try {
					tcs.TrySetResult(callback());
				}
				catch (Exception x) {
					tcs.TrySetException(new InvalidOperationException($"Exception in {currentActionDescription}, original task: {nameof(InvokeAsync)}, thread: {Thread}", x));
				}
				finally {
					CurrentActionDescription = previousActionDescription;
				}
			}, null);

			return tcs.Task;
		}

		public T Invoke<T>(
		  Func<T> callback, string currentActionDescription = null,
		  [CallerMemberName] string memberName = "",
		  [CallerFilePath] string sourceFilePath = "",
		  [CallerLineNumber] int sourceLineNumber = 0) {

			// On the loop thread the callback runs directly. From any other thread, Send blocks
			// the caller until the loop thread has run the callback and stored the result.
			if (!IsInvokeRequired) {
				return InvokeWithActionDescription(callback, currentActionDescription);
			}

			T result = default;
			SynchronizationContext.Send(_ => result = InvokeWithActionDescription(callback, currentActionDescription), null);
			return result;
		}

		private TResult InvokeWithActionDescription<TResult>(Func<TResult> callback, string currentActionDescription) {
			TResult result = default;
			// Restoring in finally keeps the outer description intact: if action A invokes B
			// inline, the description reads A, then B, then A again, even if B throws.
			string previousActionDescription = CurrentActionDescription;
			CurrentActionDescription = currentActionDescription;
			try {
				result = callback();
			}
			finally {
				CurrentActionDescription = previousActionDescription;
			}
			return result;
		}

		#endregion

		/// <summary>
		/// Fails once the instance is disposed, which lets GetOrCreateInstanceData skip it and
		/// create a fresh one.
		/// </summary>
		protected bool AddRef(object usageHint) {
			lock (SyncRoot) {
				if (IsDisposed) {
					return false;
				}

				_refs.Add(usageHint);
				return true;
			}
		}

		/// <summary>
		/// Each call removes one matching hint, and a hint not in the list throws. When the count
		/// reaches zero, the instance is marked disposed under the lock and OnDispose runs after
		/// SyncRoot is released.
		/// </summary>
		public void ReleaseRef(object usageHint) {
			lock (SyncRoot) {
				if (!_refs.Remove(usageHint)) {
					throw new InvalidOperationException("Invalid usage hint");
				}

				if (_refs.Count > 0) {
					return;
				}
				if (IsDisposed) {
					throw new InvalidOperationException("Object is already disposed");
				}

				SetDisposed(true);
			}
			OnDispose();
		}

		protected abstract void OnDispose();

		/// <summary>
		/// Thread is assigned before Start so IsInvokeRequired is correct from the first callback.
		/// Wait blocks the constructor until ThreadProc sets the event, so SynchronizationContext
		/// is ready before construction returns.
		/// </summary>
		protected void InitializeAndRunLoop(bool staThread) {
			using (var eventWaitHandle = new ManualResetEventSlim()) {
				var thread = new Thread(new ParameterizedThreadStart(ThreadProc)) {
					Name = InternalName
				};
				if (staThread) {
					thread.SetApartmentState(ApartmentState.STA);
				}
				Thread = thread;
				thread.Start(eventWaitHandle);
				eventWaitHandle.Wait();
			}
		}

		protected abstract void ThreadProc(object initializedEvent);
	}

	public abstract class SharedDispatcherInstanceDataBase<TInstanceData>
		: SharedDispatcherInstanceDataBase
		  where TInstanceData : SharedDispatcherInstanceDataBase<TInstanceData> {

		private static InstanceDataCreatedEventHandler<TInstanceData> s_created;

		protected SharedDispatcherInstanceDataBase(string name, string internalName, bool isSTA)
			: base(name, internalName, isSTA) {
		}

		private static readonly List<TInstanceData> s_instances = new List<TInstanceData>();
		/// <summary>
		/// Handlers are combined with a compare-and-swap loop: if another thread changed s_created
		/// between the read and the swap, the swap fails and the loop retries with the newer value.
		/// </summary>
		public static event InstanceDataCreatedEventHandler<TInstanceData> Created {
			add {
				InstanceDataCreatedEventHandler<TInstanceData> original, comp;
				original = s_created;
				do {
					comp = original;
					original = Interlocked.CompareExchange(ref s_created, comp + value, comp);
				} while (original != comp);
			}
			remove {
				InstanceDataCreatedEventHandler<TInstanceData> original, comp;
				original = s_created;
				do {
					comp = original;
					original = Interlocked.CompareExchange(ref s_created, comp - value, comp);
				} while (original != comp);
			}
		}

		protected static TInstanceData GetOrCreateInstanceData(Func<TInstanceData, bool> searchFunc, Func<TInstanceData> creator, object usageHint) {
			bool created;
			TInstanceData instanceData;
			lock (s_instances) {
				// Takes the first matching instance that accepts a new reference; disposed matches
				// refuse AddRef and are passed over.
				instanceData = s_instances.Where(searchFunc).FirstOrDefault(data => data.AddRef(usageHint));
				if (instanceData is null) {
					instanceData = creator();
					// The local handler removes this instance from the registry once its last
					// reference is released.
					instanceData.Disposed += CreateHandler;
					void CreateHandler(SharedDispatcherInstanceDataBase<TInstanceData> sender) {
						lock (s_instances) {
							s_instances.Remove(instanceData);
						}
					}
					s_instances.Add(instanceData);
					instanceData.AddRef(usageHint);
					created = true;
				}
				else {
					created = false;
				}
				if (created) {
					// Created handlers run while the registry lock is still held.
					s_created?.Invoke(instanceData);
				}
				return instanceData;
			}
		}

		public event InstanceDataDisposedEventHandler<SharedDispatcherInstanceDataBase<TInstanceData>> Disposed;

		protected override void OnDispose() {
			var handler = Disposed;
			if (handler is null) {
				return;
			}
			handler(this);
		}
	}

	#endregion SharedDispatchers

	#region SharedDispatchers

	public static class SharedDispatchers {
		/// <summary>
		/// CallerFilePath fills intendedUsage with the caller's source file unless a value is
		/// given, and each call returns a new wrapper.
		/// </summary>
		public static SharedDispatcher GetSharedDispatcher(string name, [CallerFilePath] string intendedUsage = null, bool staThread = false) {
			return new SharedDispatcher(name, intendedUsage, staThread);
		}

		public static SharedWindowDispatcher GetSharedWindowDispatcher(string name, [CallerFilePath] string intendedUsage = null) {
			return new SharedWindowDispatcher(name, intendedUsage);
		}
	}

	#endregion SharedDispatchers
}
