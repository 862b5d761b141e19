/*
 * Keeps a list of z-order rules per window handle and reapplies them on a dedicated background
 * thread. Callers add, change or remove rules under syncLock, and each change runs the subclass's
 * ApplyZOrder and then Perform, which only signals the awake event. The worker thread wakes on
 * that signal, runs ProcessChanges, then pauses before waiting again, so bursts of signals merge
 * into fewer passes. Dispose stops the thread first and only then releases the events and detaches
 * the destroyed-window handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Windows;
using GarmeVan.Windows.ZOrder;
using Vanara.PInvoke;

internal abstract class ZOrderWorker : IZOrderHandler, IDisposable, ILogGenerator
{
	protected readonly GarmeVan.Windows.Windows owner;
	protected readonly object syncLock = new object();
	protected readonly List<ZOrderInfo> zOrderInfos = new List<ZOrderInfo>();
	protected bool isDisposed;

	public bool BottomHwndWillStayAtBottom
	{
		get { return _bottomHwndWillStayAtBottom; }
		set { _bottomHwndWillStayAtBottom = value; }
	}

	public HWND BottomHwnd
	{
		get { return _bottomHwnd; }
		set { _bottomHwnd = value; }
	}

	protected abstract void ApplyZOrder();

	protected abstract void ProcessChanges();

	protected abstract void OnPossibleZOrderChanged(HWND hwnd);

	#region Disposing / Threading

	private bool _running = false;
	private readonly Thread _thread;
	private readonly ManualResetEvent _exitEvent = new ManualResetEvent(false);
	private readonly AutoResetEvent _awakeEvent = new AutoResetEvent(false);
	private bool _bottomHwndWillStayAtBottom = true;
	private HWND _bottomHwnd = HWND.HWND_BOTTOM;

	protected ZOrderWorker(GarmeVan.Windows.Windows windows)
	{
		owner = windows;

		_thread = new Thread(Runner) { Name = GetType().Name };
		_thread.Start();
	}

	private void Runner()
	{
		// Exit comes first because WaitAny reports the lowest signaled index, so shutdown wins
		// when both events are set.
		WaitHandle[] waitHandles = new WaitHandle[] { _exitEvent, _awakeEvent };
		while (true)
		{
			switch (WaitHandle.WaitAny(waitHandles))
			{
				case 0: return;
				default:
					ApplyChanges();
					// The pause spaces passes at least 10 ms apart while still returning early on
					// exit; Perform calls made meanwhile stay latched in the auto-reset event and
					// trigger one more pass.
					_exitEvent.WaitOne(TimeSpan.FromMilliseconds(10));
					break;
			}
		}
	}

	private void ApplyChanges()
	{
		// A call made while ProcessChanges is already running re-signals the worker instead of
		// nesting, so another pass follows.
		if (_running)//ignore recursive calls
		{
			Perform();
			return;
		}
		_running = true;

		ProcessChanges();

		_running = false;
	}

	private void ApplyZOrderAndPerform()
	{
		ApplyZOrder();
		Perform();
	}

	public void Dispose()
	{
		lock (syncLock)
		{
			if (isDisposed)
				return;

			isDisposed = true;
		}

		_exitEvent.Set();
		// Joining before disposing the events keeps the runner from waiting on a disposed handle;
		// Perform checks isDisposed, so it no longer sets the event.
		_thread.Join();

		lock (syncLock)
		{
			_exitEvent.Dispose();
			_awakeEvent.Dispose();
		}

		lock (syncLock)
		{
			foreach (var info in zOrderInfos)
			{
				info.Window.Destroyed -= infoWindow_Destroyed;
			}
			zOrderInfos.Clear();
		}
	}

	public void UpdateZOrderRule(Window window, ZOrderRule rule)
	{
		if (rule == null)
		{
			RemoveZOrderRule(window);
			return;
		}

		lock (syncLock)
		{
			if (isDisposed)
				return;

			var info = zOrderInfos.FirstOrDefault(i => i.Hwnd == window.Hwnd);
			if (info == null)
			{
				info = new ZOrderInfo
				{
					Window = window,
					Hwnd = window.Hwnd
				};

				zOrderInfos.Add(info);

				// Subscribing before the IsDestroyed check covers a window destroyed in between;
				// RemoveZOrderRule takes the same reentrant lock and detaches the handler.
				info.Window.Destroyed += infoWindow_Destroyed;

				if (info.Window.IsDestroyed)
				{
					RemoveZOrderRule(window);
					return;
				}
			}

			info.Rule = rule;
			ApplyZOrderAndPerform();
		}
	}

	private void infoWindow_Destroyed(Window window)
	{
		RemoveZOrderRule(window);
	}

	public void RemoveZOrderRule(Window window)
	{
		lock (syncLock)
		{
			if (isDisposed)
				return;
			
			var info = zOrderInfos.FirstOrDefault(i => i.Hwnd == window.Hwnd);
			if (info == null || !zOrderInfos.Remove(info))
			{
				return;
			}

			info.Window.Destroyed -= infoWindow_Destroyed;
			ApplyZOrderAndPerform();
		}
	}

	public void NotifyZOrderRuleChanged(Window window)
	{
		lock (syncLock)
		{
			if (isDisposed)
				return;

			var info = zOrderInfos.FirstOrDefault(i => i.Hwnd == window.Hwnd);
			if (info == null)
				return;
			ApplyZOrderAndPerform();
		}
	}

	public void NotifyPossibleWindowZOrderChanged(HWND hwnd)
	{
		lock (syncLock)
		{
			if (isDisposed)
				return;

			OnPossibleZOrderChanged(hwnd);
			Perform();
		}
	}

	public void Perform()
	{
		lock (syncLock)
		{
			if (isDisposed)
				return;

			_awakeEvent.Set();
		}
	}

	#endregion

	#region Logging

	public event LogGeneratedEventHandler LogGenerated;

	protected void LogDebug(string msg)
	{
		var logGenerated = LogGenerated;
		if (logGenerated == null)
			return;

		logGenerated(LogEntry.Debug(msg, GetType().FullName));
	}
	#endregion
}
