using System;
using System.Threading;

namespace GarmeVan.Modules.RemoteControl;

/// <summary>
/// Runs an action at most once per interval: with <c>immediate</c> the first call of a burst runs at once and the
/// rest of the burst is dropped; otherwise the last call runs once the burst has been quiet for the interval.
/// </summary>
public sealed class EventDebouncer : IDisposable
{
	private readonly TimeSpan _interval;
	private readonly bool _immediate;
	private readonly object _sync = new object();
	private readonly Timer _timer;
	private Action? _pending;
	private DateTime _lastCall = DateTime.MinValue;

	public EventDebouncer(TimeSpan interval, bool immediate)
	{
		_interval = interval;
		_immediate = immediate;
		_timer = new Timer(_ => RunPending(), null, Timeout.Infinite, Timeout.Infinite);
	}

	public void Debounce(Action action)
	{
		bool runNow;
		lock (_sync)
		{
			var now = DateTime.UtcNow;
			runNow = _immediate && now - _lastCall >= _interval;
			_lastCall = now;
			if (!_immediate)
			{
				_pending = action;
				_timer.Change(_interval, Timeout.InfiniteTimeSpan);
			}
		}
		if (runNow)
		{
			action();
		}
	}

	private void RunPending()
	{
		Action? action;
		lock (_sync)
		{
			action = _pending;
			_pending = null;
		}
		action?.Invoke();
	}

	public void Dispose()
	{
		_timer.Dispose();
	}
}
