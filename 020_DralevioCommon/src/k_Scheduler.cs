/*
 * Runs scheduled events on one background thread started by Start. Events are kept in a sorted map
 * whose keys are ordered by next run time. The thread waits on a stop handle, a list-changed
 * handle or a timeout (capped at one hour) until the earliest entry is due. It then takes that
 * entry out, re-inserts periodic ones one interval later and calls Execute outside the lock,
 * passing exceptions to EventException. AddEvent and RemoveEvent change the map under a lock on it
 * and signal the thread so it recomputes its wait, and Stop signals the thread and joins it.
 */
namespace Dralevio.Common
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using Dralevio.Collections.Generic;

	/// <summary>
	/// Provides specialized scheduler with own thread for events execution and map scheduling.
	/// </summary>
	public class k_Scheduler : IScheduler
	{
		/// <summary>
		/// Represents an entry in event map (dictionary).
		/// </summary>
		public class k_EventEntry : IComparable<k_EventEntry>, IComparable
		{
			/// <summary>
			/// Shared by all entries; Interlocked.Increment gives each entry a distinct, increasing
			/// id, which breaks ties between entries with equal NextRun so that the entry created
			/// first sorts first.
			/// </summary>
			static long ml_NextId;
			long ml_Id;
			ISchedulerEvent mk_Event;

			/// <summary>
			/// Creates new instance of event entry providing associated scheduled event.
			/// </summary>
			/// <param name="ak_SchedulerEvent">Scheduled event associated with entry.</param>
			public k_EventEntry(ISchedulerEvent ak_SchedulerEvent)
			{
				ml_Id = Interlocked.Increment(ref ml_NextId);
				mk_Event = ak_SchedulerEvent;
			}

			/// <summary>
			/// Gets scheduled event associated with entry.
			/// </summary>
			public ISchedulerEvent Event
			{
				get { return mk_Event; }
			}

			#region IComparable<k_EventEntry> Members

			/// <include file='Commentary.xml' path='doc/for_IComparable[@name="CompareTo(System.Object)"]/*'/>
			public int CompareTo(object obj)
			{
				return CompareTo((k_EventEntry)obj);
			}

			/// <include file='Commentary.xml' path='doc/for_IComparable{T}[@name="CompareTo(T)"]/*'/>
			public int CompareTo(k_EventEntry ak_Other)
			{
				// Orders by NextRun, then by id. For example, two entries both due at 12:00 with
				// ids 5 and 7 give -2, so id 5 runs first. Because NextRun is part of the key, an
				// entry must be erased from the map before its NextRun changes and added back
				// afterwards.
				return (mk_Event.NextRun != ak_Other.Event.NextRun) ? (mk_Event.NextRun > ak_Other.Event.NextRun) ? 1 : -1 : (int)(ml_Id - ak_Other.ml_Id);
			}

			#endregion

			#region Overrided methods

			/// <summary>
			/// Checks the objects for equality.
			/// </summary>
			/// <param name="obj">Object to be compared with.</param>
			/// <returns>true if equal, false if not equal.</returns>
			public override bool Equals(object obj)
			{
				// Entries are equal only when both NextRun and id match; a null or non-entry
				// argument makes the cast or the member access throw.
				return CompareTo(obj) == 0;
			}

			/// <summary>
			/// Calculates current object hash code.
			/// </summary>
			/// <returns>Hash code.</returns>
			public override int GetHashCode()
			{
				// Built from the id alone, so entries that compare equal also share a hash code.
				return (int)ml_Id;
			}

			#endregion

		}

		/// <summary>
		/// Used as a sorted set: values are always null. The map also serves as the lock object for
		/// every access.
		/// </summary>
		ISortedMap<k_EventEntry, object> mk_Events;
		Thread mk_Thread;
		/// <summary>
		/// Set by AddEvent and RemoveEvent to wake the thread so it recomputes the wait for the new
		/// head entry.
		/// </summary>
		AutoResetEvent mk_EventListChangedEvent;
		AutoResetEvent mk_StopEvent;

		private readonly IDateTimeProvider _dateTimeProvider;

		#region Constructors & destructors

		/// <summary>
		/// Creates new instance of a scheduler.
		/// </summary>
		public k_Scheduler()
			: this(new DateTimeProvider())
		{

		}

		/// <summary>
		/// Creates new instance of a scheduler.
		/// </summary>
		public k_Scheduler(IDateTimeProvider dateTimeProvider)
		{
			mk_Events = new k_SkipList<k_EventEntry, object>();
			mk_EventListChangedEvent = new AutoResetEvent(false);
			mk_StopEvent = new AutoResetEvent(false);
			_dateTimeProvider = dateTimeProvider;
		}
		#endregion

		#region Instance thread methods/properties

		void ThreadProc()
		{
			try
			{
				// Before the first wait, periodic events are realigned to the present and one-time
				// events already in the past are dropped.
				lock (mk_Events)
					SetNextRunToFutureCloseToUtcNow();

				var waitHandles = new WaitHandle[] { mk_StopEvent, mk_EventListChangedEvent };
				// Starts at zero so the first WaitAny times out at once and the head entry is
				// examined immediately.
				var currentWaitTimeout = new TimeSpan(0);
				var maxWaitTimeoutTicks = TimeSpan.FromHours(1).Ticks;
				// WaitAny returns 0 only when the stop handle is signalled. A timeout of -1 ms has
				// -10000 ticks, which is below the cap, so it passes through as an infinite wait;
				// longer timeouts are clamped to one hour.
				while (WaitHandle.WaitAny(waitHandles, currentWaitTimeout.Ticks > maxWaitTimeoutTicks ? TimeSpan.FromTicks(maxWaitTimeoutTicks) : currentWaitTimeout, false) != 0)
				{

					while (true)
					{
						// Checked between events so that a run of due events cannot hold off a
						// stop request.
						if (mk_StopEvent.WaitOne(0, false))
							return;

						k_EventEntry eventEntry = null;
						lock (mk_Events)
						{
							var eventIter = mk_Events.Begin;
							if (eventIter != mk_Events.End)
								eventEntry = eventIter.Current.Key;
							else
							{
								// The map is empty, so the thread sleeps until stopped or until
								// the list changes.
								currentWaitTimeout = new TimeSpan(0, 0, 0, 0, -1);    // infinite
								break;
							}

							var utcNow = _dateTimeProvider.UtcNow;

							currentWaitTimeout = eventEntry.Event.NextRun - utcNow;
							// A periodic event more than two intervals overdue causes all events
							// to be realigned instead of replaying every missed run. With a 1
							// minute interval and NextRun 3 minutes ago, 180000 > 120000. A zero
							// wait then re-enters the loop at once.
							if (eventEntry.Event.IsPeriodic() && -currentWaitTimeout.TotalMilliseconds > eventEntry.Event.Interval.TotalMilliseconds * 2)
							{
								SetNextRunToFutureCloseToUtcNow();
								currentWaitTimeout = new TimeSpan(0);
								break;
							}

							// Not yet due: the remaining time becomes the wait.
							if (currentWaitTimeout.Ticks >= 0)
								break;

							currentWaitTimeout = TimeSpan.MaxValue;
							// Erased before NextRun changes because NextRun orders the map. A
							// periodic event advances by exactly one interval, so a run that is up
							// to two intervals late catches up by running repeatedly.
							mk_Events.Erase(eventIter);
							if (eventEntry.Event.IsPeriodic())
							{
								eventIter.Current.Key.Event.IncrementNextRun();
								mk_Events.Add(eventIter.Current);
							}

							// Preparation happens under the lock, while Execute runs after it is
							// released so handlers do not block AddEvent or RemoveEvent.
							eventEntry.Event.PrepareToExecution();
						}

						if (eventEntry != null)
						{
							try
							{
								eventEntry.Event.Execute();
							}
							catch (Exception ex)
							{
								OnEventException(this, eventEntry.Event, ex);
							}
						}
					}
				}
			}
			catch
			{
				// Clearing the thread reference makes IsRunning false and lets Start create a new
				// thread after a failure.
				mk_Thread = null;
				throw;
			}
		}

		void SetNextRunToFutureCloseToUtcNow()
		{
			// Each step keeps, drops or reinserts the current entry and returns the iterator at
			// which to continue.
			for (var iter = mk_Events.Begin; iter != mk_Events.End; iter = SetNextRunToFuture(iter))
			{
			}
		}

		void OnEventException(IScheduler ak_Scheduler, ISchedulerEvent ak_Event, Exception ak_Exception)
		{
			// Exceptions thrown by subscribers are swallowed so the scheduler thread keeps
			// running.
			if (EventException != null)
				try
				{
					EventException(ak_Scheduler, ak_Event, ak_Exception);
				}
				catch
				{
				}
		}

		/// <summary>
		/// Returns the iterator following the erased entry, after re-adding the record with the new
		/// NextRun.
		/// </summary>
		k_Iterator<KeyValuePair<k_EventEntry, object>> SetEventTime(k_Iterator<KeyValuePair<k_EventEntry, object>> ak_EventIter, DateTime ar_NextRun)
		{
			var iter = mk_Events.Erase(ak_EventIter);
			var rec = ak_EventIter.Current;
			rec.Key.Event.NextRun = ar_NextRun;
			mk_Events.Add(rec);
			return iter;
		}

		k_Iterator<KeyValuePair<k_EventEntry, object>> SetNextRunToFuture(k_Iterator<KeyValuePair<k_EventEntry, object>> ak_EventIter)
		{
			var rec = ak_EventIter.Current;
			var schedulerEvent = rec.Key.Event;
			var utcNow = _dateTimeProvider.UtcNow;
			// For intervals of 10 s or more, "now" is moved back one second, so an event that fell
			// due within the last second still counts as current.
			if (schedulerEvent.Interval >= TimeSpan.FromSeconds(10))
				utcNow = utcNow.AddSeconds(-1);

			// Keep one time events which are still in the future.
			if (schedulerEvent.NextRun >= utcNow && !schedulerEvent.IsPeriodic())
				return ++ak_EventIter;

			// Periodic events are always erased and reinserted, and past one-time events are
			// dropped. For example, NextRun 10:00, interval 1 h and now 12:30 give a difference of
			// 2.5 h, a count of 2+1 and a new NextRun of 13:00.
			var iter = mk_Events.Erase(ak_EventIter);
			if (schedulerEvent.IsPeriodic())
			{
				// Move the next run of periodic event close to the present time.
				schedulerEvent.IncrementNextRunFromNow(utcNow);
				mk_Events.Add(rec);
			}
			return iter;
		}

		#endregion

		#region IScheduler Members

		/// <include file='Commentary.xml' path='doc/for_scheduler[@name="IsRunning"]/*'/>
		public bool IsRunning
		{
			// False after Stop or after the thread procedure fails.
			get { return mk_Thread != null; }
		}


		/// <summary>
		/// Event raised when scheduled event throws an exception.
		/// </summary>
		public event k_SchedulerEvent.EventExceptionHandler EventException;



		/// <include file='Commentary.xml' path='doc/for_scheduler[@name="AddEvent(ISchedulerEvent)"]/*'/>
		public void AddEvent(ISchedulerEvent ak_Event)
		{
			// Check input data.
			if (!ak_Event.SetNextRunToFuture(_dateTimeProvider.UtcNow))
				return;

			// Add event.

			lock (mk_Events)
				mk_Events.Add(new k_EventEntry(ak_Event), null);

			// A one-time event already in the past is rejected above and never reaches this
			// signal.
			mk_EventListChangedEvent.Set();
		}


		/// <include file='Commentary.xml' path='doc/for_scheduler[@name="CreateDailyEvent(TimerCallback,object,TimeSpan)"]/*'/>
		public ICallbackSchedulerEvent CreateDailyEvent(TimerCallback ak_Handler, object ak_State, TimeSpan ar_TimeOfDayUtc)
		{
			return CreateDailyEvent(ak_Handler, ak_State, ar_TimeOfDayUtc, false, 1);
		}


		/// <include file='Commentary.xml' path='doc/for_scheduler[@name="CreateDailyEvent(TimerCallback,object,TimeSpan,bool,int)"]/*'/>
		public ICallbackSchedulerEvent CreateDailyEvent(TimerCallback ak_Handler, object ak_State, TimeSpan ar_TimeOfDayUtc, bool ab_Asynchronous, int ai_MaxParallelCalls)
		{
			// The first run is today's UTC date plus the time of day. Created at 09:00 for 08:00,
			// AddEvent moves it forward by 0+1 days to tomorrow 08:00.
			var schedulerEvent = new k_SchedulerEvent(ak_Handler, ak_State, TimeSpan.FromDays(1), _dateTimeProvider.UtcNow.Date.Add(ar_TimeOfDayUtc), ab_Asynchronous, ai_MaxParallelCalls);
			// Routes exceptions raised inside the event to the same handler the scheduler thread
			// uses.
			schedulerEvent.EventException += OnEventException;
			return schedulerEvent;
		}


		/// <include file='Commentary.xml' path='doc/for_scheduler[@name="CreateOneTimeEvent(TimerCallback,object,DateTime)"]/*'/>
		public ICallbackSchedulerEvent CreateOneTimeEvent(TimerCallback ak_Handler, object ak_State, DateTime ar_TimeUtc)
		{
			return CreateOneTimeEvent(ak_Handler, ak_State, ar_TimeUtc, false, 1);
		}

		/// <include file='Commentary.xml' path='doc/for_scheduler[@name="CreateOneTimeEvent(TimerCallback,object,DateTime,bool,int)"]/*'/>
		public ICallbackSchedulerEvent CreateOneTimeEvent(TimerCallback ak_Handler, object ak_State, DateTime ar_TimeUtc, bool ab_Asynchronous, int ai_MaxParallelCalls)
		{
			// The negative interval makes IsPeriodic false, so the event runs once.
			var schedulerEvent = new k_SchedulerEvent(ak_Handler, ak_State, TimeSpan.FromTicks(-10000), ar_TimeUtc, ab_Asynchronous, ai_MaxParallelCalls);
			schedulerEvent.EventException += OnEventException;
			return schedulerEvent;
		}


		/// <include file='Commentary.xml' path='doc/for_scheduler[@name="CreatePeriodicEvent(TimerCallback,object,DateTime,TimeSpan)"]/*'/>
		public ICallbackSchedulerEvent CreatePeriodicEvent(TimerCallback ak_Handler, object ak_State, DateTime ar_StartTimeUtc, TimeSpan ar_Period)
		{
			return CreatePeriodicEvent(ak_Handler, ak_State, ar_StartTimeUtc, ar_Period, false, 1);
		}

		/// <include file='Commentary.xml' path='doc/for_scheduler[@name="CreatePeriodicEvent(TimerCallback,object,DateTime,TimeSpan,bool,int)"]/*'/>
		public ICallbackSchedulerEvent CreatePeriodicEvent(TimerCallback ak_Handler, object ak_State, DateTime ar_StartTimeUtc, TimeSpan ar_Period, bool ab_Asynchronous, int ai_MaxParallelCalls)
		{
			var schedulerEvent = new k_SchedulerEvent(ak_Handler, ak_State, ar_Period, ar_StartTimeUtc, ab_Asynchronous, ai_MaxParallelCalls);
			schedulerEvent.EventException += OnEventException;
			return schedulerEvent;
		}


		/// <summary>
		/// Checks if specified event is scheduled.
		/// </summary>
		/// <param name="ak_Event">Event to check scheduling for.</param>
		/// <returns>true if event is scheduled, false if event is not scheduled.</returns>
		public bool ContainsEvent(ISchedulerEvent ak_Event)
		{
			lock (mk_Events)
			{
				foreach (var entry in mk_Events.Keys)
				{
					// Compares by reference, scanning every entry.
					if (entry.Event == ak_Event)
						return true;
				}
				return false;
			}
		}


		/// <include file='Commentary.xml' path='doc/for_scheduler[@name="RemoveEvent(ISchedulerEvent)"]/*'/>
		public bool RemoveEvent(ISchedulerEvent ak_Event)
		{
			lock (mk_Events)
			{
				for (var eventIter = mk_Events.Begin; eventIter != mk_Events.End; ++eventIter)
				{
					if (eventIter.Current.Key.Event != ak_Event)
						continue;

					// Returns at once, so the erased iterator is never advanced.
					mk_Events.Erase(eventIter);
					mk_EventListChangedEvent.Set();
					return true;
				}
			}
			return false;
		}


		/// <include file='Commentary.xml' path='doc/for_scheduler[@name="Start()"]/*'/>
		public void Start()
		{
			if (mk_Thread == null)
			{
				mk_Thread = new Thread(ThreadProc);
				mk_Thread.Name = "Scheduler";
				mk_Thread.Start();
			}
		}


		/// <include file='Commentary.xml' path='doc/for_scheduler[@name="Stop()"]/*'/>
		public void Stop()
		{
			if (mk_Thread != null)
			{
				mk_StopEvent.Set();
				// Waits up to 30 seconds for the thread to exit before aborting it.
				if (!mk_Thread.Join(30000))
					mk_Thread.Abort();
				mk_Thread = null;
			}
		}

		#endregion
	}
}
