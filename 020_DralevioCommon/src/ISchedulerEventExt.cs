namespace Dralevio.Common
{
	using System;

	/// <summary>
	/// Set of extension methods on <see cref="ISchedulerEvent"/>
	/// </summary>
	public static class ISchedulerEventExt
	{
		/// <summary>
		/// Determines whether scheduled event is periodic. Periodic event runs again and again with specified time Interval.
		/// </summary>
		/// <param name="schedulerEvent">Event to check</param>
		/// <returns>True is event is periodic</returns>
		public static bool IsPeriodic(this ISchedulerEvent schedulerEvent)
		{
			return schedulerEvent.Interval.Ticks > 0;
		}

		/// <summary>
		/// Increments next scheduled run for one interval
		/// </summary>
		/// <param name="schedulerEvent">Event to increment next run for</param>
		public static void IncrementNextRun(this ISchedulerEvent schedulerEvent)
		{
			schedulerEvent.NextRun += schedulerEvent.Interval;
		}

		/// <summary>
		/// Updated next scheduled run to the time in the future using crurrent time specified
		/// </summary>
		/// <param name="schedulerEvent">Event to update nexrt run for</param>
		/// <param name="utcNow">Present time</param>
		public static void IncrementNextRunFromNow(this ISchedulerEvent schedulerEvent, DateTime utcNow)
		{
			var timeDiff = utcNow - schedulerEvent.NextRun;
			var intervalcount = timeDiff.Ticks / schedulerEvent.Interval.Ticks + (timeDiff.Ticks > 0 ? 1 : 0);
			schedulerEvent.NextRun = schedulerEvent.NextRun.AddTicks(intervalcount * schedulerEvent.Interval.Ticks);
		}

		/// <summary>
		/// Moves the next scheduled run of a periodic event to the future using the present time specified
		/// </summary>
		/// <param name="schedulerEvent">Event to update</param>
		/// <param name="utcNow">Present time</param>
		/// <returns>True if event should be scheduled, otherwise - false</returns>
		public static bool SetNextRunToFuture(this ISchedulerEvent schedulerEvent, DateTime utcNow)
		{
			if (schedulerEvent.Interval >= TimeSpan.FromSeconds(10))
				utcNow = utcNow.AddSeconds(-1);

			// Check next run.
			if (schedulerEvent.NextRun >= utcNow)
				return true;

			// Do not schedule one time events in the past.
			if (!IsPeriodic(schedulerEvent))
				return false;

			// If cannot solve the event now, update the time of next run.
			IncrementNextRunFromNow(schedulerEvent, utcNow);

			return true;
		}
	}
}
