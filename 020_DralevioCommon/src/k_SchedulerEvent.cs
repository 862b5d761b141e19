namespace Dralevio.Common
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>
	/// A scheduled callback: runs at NextRun and, with a positive interval, every interval after
	/// it (a negative interval makes it a one-time event). An asynchronous event runs on the
	/// thread pool, at most MaxParallelCalls at a time, and reports a callback fault through
	/// EventException; a synchronous one lets the fault reach the scheduler.
	/// </summary>
	public class k_SchedulerEvent : ICallbackSchedulerEvent
	{
		public delegate void EventExceptionHandler(IScheduler ak_Scheduler, ISchedulerEvent ak_Event, Exception ak_Exception);

		public event EventExceptionHandler EventException;

		private readonly TimerCallback mk_Callback;
		private readonly bool mb_Asynchronous;
		private readonly int mi_MaxParallelCalls;
		private int mi_RunningCalls;

		public k_SchedulerEvent(TimerCallback ak_Callback, object ak_State, TimeSpan ar_Interval, DateTime ar_NextRunUtc, bool ab_Asynchronous, int ai_MaxParallelCalls)
		{
			mk_Callback = ak_Callback;
			State = ak_State;
			Interval = ar_Interval;
			NextRun = ar_NextRunUtc;
			mb_Asynchronous = ab_Asynchronous;
			mi_MaxParallelCalls = ai_MaxParallelCalls;
		}

		public object State { get; set; }

		public TimeSpan Interval { get; private set; }

		public DateTime NextRun { get; set; }

		public bool IsRunning
		{
			get { return Volatile.Read(ref mi_RunningCalls) > 0; }
		}

		public void PrepareToExecution()
		{
		}

		public void Execute()
		{
			if (Interlocked.Increment(ref mi_RunningCalls) > Math.Max(1, mi_MaxParallelCalls))
			{
				Interlocked.Decrement(ref mi_RunningCalls);
				return;
			}

			if (!mb_Asynchronous)
			{
				try
				{
					mk_Callback(State);
				}
				finally
				{
					Interlocked.Decrement(ref mi_RunningCalls);
				}
				return;
			}

			Task.Run(() =>
			{
				try
				{
					mk_Callback(State);
				}
				catch (Exception ex)
				{
					EventException?.Invoke(null, this, ex);
				}
				finally
				{
					Interlocked.Decrement(ref mi_RunningCalls);
				}
			});
		}
	}
}
