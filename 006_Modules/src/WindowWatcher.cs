/*
 * Watches a shared window collection and raises Triggered for each window event that concerns a
 * window matching any of the given filters. Start subscribes only to the event kinds enabled in
 * the config and, if configured, checks every existing window at once; Stop removes the same set
 * and raises Stopped. WhenTriggered turns the next match into a task, completing at once when a
 * matching window already exists and failing when the watcher is not started or gets stopped. When
 * built during a JSON-RPC client call, the watcher is added to that connection's resource for
 * removal, and removal stops it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GarmeVan.Common;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.Resources;
using GarmeVan.Modules.Windows;

internal sealed class WindowWatcher : Resource, IWindowWatcher, IResource, JsonRPC.IRPCLifeTimeAwareInstance, JsonRPC.IRPCInstance, IDisposable
	{
		public WindowWatcher(WindowFilter[] WindowFilters, WindowWatcherConfig Config, GarmeVan.Modules.Windows.Windows Windows, IResources resources) : base(NewName)
		{
			windowFilters = WindowFilters;
			config = (Config ?? new WindowWatcherConfig());
			windows = Windows;
			JsonRPC.ClientConnection current = JsonRPC.ClientConnection.Current;
			if (current == null)
			{
				return;
			}
			resources.CreateOrGetClientConnectionResource(null).AddResourceToRemove(this);
		}

		private static string NewName
		{
			get
			{
				// Each instance takes the next id from a static counter, so an id of 3 gives the
				// name WindowWatcher3.
				int next = idCounter.Next;
				return string.Format("WindowWatcher{0}", next);
			}
		}

		public IWindow[] Windows
		{
			get
			{
				// Filtered again on every read, so the array reflects the windows present at that
				// moment.
				return windows.All.Where(new Func<IWindow, bool>(IsMatching)).ToArray<IWindow>();
			}
		}

		public void Start()
		{
			lock (syncRoot)
			{
				// Repeated Start calls return here, so no handler is ever added twice.
				if (isStarted)
				{
					return;
				}
				isStarted = true;
				// Each event is subscribed only if its flag is set; Stop removes by the same
				// flags, so they must read the same at both times.
				if (config.TriggerOnActivated)
				{
					windows.Activated += new WindowActivatedEventHandler(OnWindowActivated);
				}
				if (config.TriggerOnCreated)
				{
					windows.Created += new WindowCreatedEventHandler(OnWindowCreated);
				}
				if (config.TriggerOnDeactivated)
				{
					windows.Deactivated += new WindowDeactivatedEventHandler(OnWindowDeactivated);
				}
				if (config.TriggerOnDestroyed)
				{
					windows.Destroyed += new WindowDestroyedEventHandler(OnWindowDestroyed);
				}
				if (config.TriggerOnHidden)
				{
					windows.Hidden += new WindowHiddenEventHandler(OnWindowHidden);
				}
				if (config.TriggerOnShowed)
				{
					windows.Showed += new WindowShowedEventHandler(OnWindowShowed);
				}
				if (config.TriggerOnTitleChanged)
				{
					windows.TitleChanged += new WindowTitleChangedEventHandler(OnWindowTitleChanged);
				}
				if (config.TriggerOnMovedOrResized)
				{
					windows.MovedOrResized += new WindowMovedOrResizedEventHandler(OnWindowMovedOrResized);
				}
				if (config.TriggerOnIsTaskbarWindowChanged)
				{
					windows.IsTaskbarWindowChanged += new IsTaskbarWindowChangedEventHandler(OnIsTaskbarWindowChanged);
				}
				if (config.TriggerOnApplicationChanged)
				{
					windows.ApplicationChanged += new WindowApplicationChangedEventHandler(OnWindowApplicationChanged);
				}
				if (config.TriggerOnTagChanged)
				{
					windows.TagChanged += new WindowTagChangedEventHandler(OnWindowTagChanged);
				}
			}
			// The initial scan runs outside the lock and only on the first Start, so Triggered
			// handlers for existing windows run without holding syncRoot.
			if (!config.TriggerOnWatcherStart)
			{
				return;
			}
			foreach (IWindow window in windows.All)
			{
				TriggerIfMatching(window);
			}
		}

		private void TriggerIfMatching(IWindow Window)
		{
			if (!IsMatching(Window))
			{
				return;
			}
			// Copying the delegate first keeps a handler removed on another thread from causing a
			// call on null between the check and the invoke.
			WindowWatcherEventHandler windowWatcherEventHandler = Triggered;
			if (windowWatcherEventHandler == null)
			{
				return;
			}
			windowWatcherEventHandler(Window);
		}

		public void Stop()
		{
			lock (syncRoot)
			{
				if (!isStarted)
				{
					return;
				}
				isStarted = false;
				if (config.TriggerOnActivated)
				{
					// Removing a newly created delegate works because delegates compare equal by
					// method and target.
					windows.Activated -= new WindowActivatedEventHandler(OnWindowActivated);
				}
				if (config.TriggerOnCreated)
				{
					windows.Created -= new WindowCreatedEventHandler(OnWindowCreated);
				}
				if (config.TriggerOnDeactivated)
				{
					windows.Deactivated -= new WindowDeactivatedEventHandler(OnWindowDeactivated);
				}
				if (config.TriggerOnDestroyed)
				{
					windows.Destroyed -= new WindowDestroyedEventHandler(OnWindowDestroyed);
				}
				if (config.TriggerOnHidden)
				{
					windows.Hidden -= new WindowHiddenEventHandler(OnWindowHidden);
				}
				if (config.TriggerOnShowed)
				{
					windows.Showed -= new WindowShowedEventHandler(OnWindowShowed);
				}
				if (config.TriggerOnTitleChanged)
				{
					windows.TitleChanged -= new WindowTitleChangedEventHandler(OnWindowTitleChanged);
				}
				if (config.TriggerOnMovedOrResized)
				{
					windows.MovedOrResized -= new WindowMovedOrResizedEventHandler(OnWindowMovedOrResized);
				}
				if (config.TriggerOnIsTaskbarWindowChanged)
				{
					windows.IsTaskbarWindowChanged -= new IsTaskbarWindowChangedEventHandler(OnIsTaskbarWindowChanged);
				}
				if (config.TriggerOnApplicationChanged)
				{
					windows.ApplicationChanged -= new WindowApplicationChangedEventHandler(OnWindowApplicationChanged);
				}
				if (config.TriggerOnTagChanged)
				{
					windows.TagChanged -= new WindowTagChangedEventHandler(OnWindowTagChanged);
				}
				// Stopped is raised while syncRoot is still held, so pending waiters fail before
				// another Start can proceed.
				WatcherStopCallback stopCallback = Stopped;
				if (stopCallback == null)
				{
					return;
				}
				stopCallback();
			}
		}

		protected override Task OnRemoveResource()
		{
			lock (syncRoot)
			{
				// Monitor locks are re-entrant, so Stop can take syncRoot again inside this lock.
				Stop();
			}
			return base.OnRemoveResource();
		}

		public event WindowWatcherEventHandler Triggered;

		private event WatcherStopCallback Stopped;

		public Task<IWindow> WhenTriggered()
		{
			TriggerWaiter waiter = new TriggerWaiter();
			waiter.owner = this;
			waiter.completionSource = new TaskCompletionSource<IWindow>();
			// Handlers are attached before existing windows are checked, so a match raised in
			// between is not lost; TrySetResult makes a second completion harmless.
			Triggered += new WindowWatcherEventHandler(waiter.CompleteWait);
			Stopped += new WatcherStopCallback(waiter.CancelWait);
			IWindow matchingWindow = windows.All.FirstOrDefault(new Func<IWindow, bool>(IsMatching));
			if (matchingWindow != null)
			{
				waiter.CompleteWait(matchingWindow);
			}
			// Checked last: a watcher that is not started fails the task unless a matching window
			// already completed it, since TrySetException does nothing on a finished task.
			lock (syncRoot)
			{
				if (!isStarted)
				{
					waiter.CancelWait();
				}
			}
			return waiter.completionSource.Task;
		}

		private bool IsMatching(IWindow Window)
		{
			// Any returns false for an empty filter array, so a watcher without filters never
			// matches a window.
			return System.Linq.Enumerable.Any(windowFilters, new Func<WindowFilter, bool>(Window.IsMatchingFilter));
		}

		private void OnWindowTagChanged(IWindow window, string tag)
		{
			TriggerIfMatching(window);
		}

		private void OnWindowApplicationChanged(IWindow window, IApplication application)
		{
			TriggerIfMatching(window);
		}

		private void OnIsTaskbarWindowChanged(IWindow window, bool isTaskbarWindow)
		{
			TriggerIfMatching(window);
		}

		private void OnWindowMovedOrResized(IWindow window)
		{
			TriggerIfMatching(window);
		}

		private void OnWindowTitleChanged(IWindow window)
		{
			TriggerIfMatching(window);
		}

		private void OnWindowShowed(IWindow window)
		{
			TriggerIfMatching(window);
		}

		private void OnWindowHidden(IWindow window)
		{
			TriggerIfMatching(window);
		}

		private void OnWindowDestroyed(IWindow window)
		{
			TriggerIfMatching(window);
		}

		private void OnWindowDeactivated(IWindow window)
		{
			TriggerIfMatching(window);
		}

		private void OnWindowCreated(IWindow window)
		{
			TriggerIfMatching(window);
		}

		private void OnWindowActivated(IWindow window)
		{
			TriggerIfMatching(window);
		}

		private readonly WindowFilter[] windowFilters;

		private readonly WindowWatcherConfig config;

		private readonly GarmeVan.Modules.Windows.Windows windows;

		private bool isStarted;

		private static readonly IdIntValue idCounter = new IdIntValue(0);

		private readonly object syncRoot = new object();

		/// <summary>
		/// Links one WhenTriggered task to the watcher's events; whichever of CompleteWait or
		/// CancelWait runs first settles the task, and both detach the waiter's handlers.
		/// </summary>
		private sealed class TriggerWaiter
		{
			public TaskCompletionSource<IWindow> completionSource;

			public WindowWatcher owner;

			internal void CancelWait()
			{
				completionSource.TrySetException(new InvalidOperationException(StringResolver.GetString(-1889649309)));
				// Detaching during a raise is allowed: the event being raised already holds its
				// invocation list, so the removal affects only later raises.
				owner.Triggered -= new WindowWatcherEventHandler(CompleteWait);
				owner.Stopped -= new WatcherStopCallback(CancelWait);
			}

			internal void CompleteWait(IWindow window)
			{
				completionSource.TrySetResult(window);
				owner.Triggered -= new WindowWatcherEventHandler(CompleteWait);
				owner.Stopped -= new WatcherStopCallback(CancelWait);
			}
		}

		private delegate void WatcherStopCallback();
	}
