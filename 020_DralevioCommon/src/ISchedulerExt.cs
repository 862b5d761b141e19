namespace Dralevio.Common
{
	using System;
	using System.Threading;

	/// <summary>
	/// Extensions to scheduler interface
	/// </summary>
	public static class ISchedulerExt
	{
		/// <summary>
		/// Creates daily event and then registers it in the scheduler. 
		/// </summary>
		/// <param name="scheduler">Scheduler where the event should be registered</param>
		/// <param name="handler">The delegate to be invoked when the event triggers</param>
		/// <param name="state">An object to pass to the delegate</param>
		/// <param name="timeOfDayUtc">Time of day when the event should be invoked</param>
		/// <returns>Instance of scheduler event</returns>
		public static ICallbackSchedulerEvent AddDailyEvent(this IScheduler scheduler, TimerCallback handler, object state, TimeSpan timeOfDayUtc)
		{
			var schedulerEvent = scheduler.CreateDailyEvent(handler, state, timeOfDayUtc);
			scheduler.AddEvent(schedulerEvent);
			return schedulerEvent;
		}


		/// <summary>
		/// Creates daily event and then registers it in the scheduler. 
		/// </summary>
		/// <param name="scheduler">Scheduler where the event should be registered</param>
		/// <param name="handler">The delegate to be invoked when the event triggers</param>
		/// <param name="state">An object to pass to the delegate</param>
		/// <param name="timeOfDayUtc">Time of day when the event should be invoked</param>
		/// <param name="asynchronous">Asynchronous sign</param>
		/// <param name="maxParallelCalls">Maximum number of parallel calls</param>
		/// <returns>Instance of scheduler event</returns>
		public static ICallbackSchedulerEvent AddDailyEvent(this IScheduler scheduler, TimerCallback handler, object state, TimeSpan timeOfDayUtc, bool asynchronous, int maxParallelCalls)
		{
			var schedulerEvent = scheduler.CreateDailyEvent(handler, state, timeOfDayUtc, asynchronous, maxParallelCalls);
			scheduler.AddEvent(schedulerEvent);
			return schedulerEvent;
		}


		/// <summary>
		/// Creates event which executes once
		/// </summary>
		/// <param name="scheduler">Scheduler where the event should be registered</param>
		/// <param name="handler">The delegate to be invoked when the event triggers</param>
		/// <param name="state">An object to pass to the delegate</param>
		/// <param name="timeUtc">Execution time</param>
		/// <returns>Scheduler event</returns>
		public static ICallbackSchedulerEvent AddOneTimeEvent(this IScheduler scheduler, TimerCallback handler, object state, DateTime timeUtc)
		{
			var schedulerEvent = scheduler.CreateOneTimeEvent(handler, state, timeUtc);
			scheduler.AddEvent(schedulerEvent);
			return schedulerEvent;
		}

		/// <summary>
		/// Creates event which executes once
		/// </summary>
		/// <param name="scheduler">Scheduler where the event should be registered</param>
		/// <param name="handler">The delegate to be invoked when the event triggers</param>
		/// <param name="state">An object to pass to the delegate</param>
		/// <param name="timeUtc">Execution time</param>
		/// <param name="asynchronous">Asynchronous sign</param>
		/// <param name="maxParallelCalls">Maximum number of parallel calls</param>
		/// <returns>Scheduler event</returns>
		public static ICallbackSchedulerEvent AddOneTimeEvent(this IScheduler scheduler, TimerCallback handler, object state, DateTime timeUtc, bool asynchronous, int maxParallelCalls)
		{
			var schedulerEvent = scheduler.CreateOneTimeEvent(handler, state, timeUtc, asynchronous, maxParallelCalls);
			scheduler.AddEvent(schedulerEvent);
			return schedulerEvent;
		}

		/// <summary>
		/// Creates periodic event and then registers it in the scheduler. 
		/// </summary>
		/// <param name="scheduler">Scheduler where the event should be registered</param>
		/// <param name="handler">The delegate to be invoked when the event triggers</param>
		/// <param name="state">An object to pass to the delegate</param>
		/// <param name="startTimeUtc">The time when the event will occur for the first time</param>
		/// <param name="period">Period of event execution</param>
		/// <returns>Scheduler event</returns>
		public static ICallbackSchedulerEvent AddPeriodicEvent(this IScheduler scheduler, TimerCallback handler, object state, DateTime startTimeUtc, TimeSpan period)
		{
			var schedulerEvent = scheduler.CreatePeriodicEvent(handler, state, startTimeUtc, period);
			scheduler.AddEvent(schedulerEvent);
			return schedulerEvent;
		}

		/// <summary>
		/// Creates periodic event and then registers it in the scheduler. 
		/// </summary>
		/// <param name="scheduler">Scheduler where the event should be registered</param>
		/// <param name="handler">The delegate to be invoked when the event triggers</param>
		/// <param name="state">An object to pass to the delegate</param>
		/// <param name="startTimeUtc">The time when the event will occur for the first time</param>
		/// <param name="period">Period of event execution</param>
		/// <param name="asynchronous">Asynchronous sign</param>
		/// <param name="maxParallelCalls">Maximum number of parallel calls</param>
		/// <returns>Scheduler event</returns>
		public static ICallbackSchedulerEvent AddPeriodicEvent(this IScheduler scheduler, TimerCallback handler, object state, DateTime startTimeUtc, TimeSpan period, bool asynchronous, int maxParallelCalls)
		{
			var schedulerEvent = scheduler.CreatePeriodicEvent(handler, state, startTimeUtc, period, asynchronous, maxParallelCalls);
			scheduler.AddEvent(schedulerEvent);
			return schedulerEvent;
		}
	}
}
