using JsonRPC;

using System;
using System.ComponentModel;

namespace GarmeVan.Modules.Contracts.ActivityTracker
{
	/// <summary>
	/// A user activity event.
	/// </summary>
	/// <param name="source">The activity source.</param>
	public delegate void ActivityDetectedEventHandler(IActivityEventSource source);
	
	/// <summary>
	/// A user activity source.
	/// </summary>
	public interface IActivityEventSource
	{
		/// <summary>
		/// Fires when user activity was detected.
		/// </summary>
		[RPC]
		event ActivityDetectedEventHandler ActivityDetected;
	}

	/// <summary>
	/// A callback function for when a user is idle.
	/// </summary>
	/// <param name="idleTimeInSeconds">The new idle time in seconds.</param>
	public delegate void UserIdleEventHandler(int idleTimeInSeconds);

	/// <summary>
	/// A callback function for when idle is imminent.
	/// </summary>
	/// <param name="idleTimeInSeconds">The new idle time in seconds.</param>
	/// <param name="timeTillUserIsIdle">
	/// The remaining time until the user is no longer active.
	/// This is the remaining value of
	/// <see cref="IActivityTracker.IdleTimeoutInSeconds"/>.
	/// </param>
	public delegate void UserIdleImminentEventHandler(int idleTimeInSeconds, int timeTillUserIsIdle);

	/// <summary>
	/// A callback function for when idle is no longer detected.
	/// </summary>
	public delegate void UserIdleImminentRemovedEventHandler();

	/// <summary>
	/// A callback function for when user is active.
	/// </summary>
	public delegate void UserActiveEventHandler();


	/// <summary>
	/// An object that describes an activity tracker. With this
	/// GarmeVan can detect user activity and triggers events
	/// when the user is detected idle.
	/// </summary>
	[RPC("garmeVan.activityTracker")]
	public interface IActivityTracker
	{
		/// <summary>
		/// Returns the Session Identifier (SID).
		/// </summary>
		[RPC]
		Guid CurrentSessionId { get; }

		/// <summary>
		/// Returns whether user is active.
		/// </summary>
		[RPC]
		bool IsUserActive { get; }

		/// <summary>
		/// Returns whether user is not a while inactive.
		/// </summary>
		[RPC]
		bool IsUserIdle { get; }


		/// <summary>
		/// Returns the elapsed time since activity was last detected or since
		/// <see cref="SetUserActive"/> was explicitly triggered (resets to 0).
		/// </summary>
		[RPC]
		int ElapsedActiveTimeInSeconds { get; }

		/// <summary>
		/// Returns the elapsed time since idle started last (idle start is implied by
		/// passing <see cref="IdleTimeoutInSeconds"/>, see also:
		/// <see cref="UserIdle"/> and <see cref="UserIdleImminent"/>).
		/// </summary>
		[RPC]
		int ElapsedIdleTimeInSeconds { get; }


		/// <summary>
		/// Gets or sets the time in seconds it takes when user activity
		/// was last seen with being idle, before <see cref="UserActiveEventHandler"/> fires.
		/// This resets <see cref="ElapsedActiveTimeInSeconds"/>.
		/// </summary>
		[RPC]
		int ActivityTimeoutInSeconds { get; set; }

		/// <summary>
		/// Gets or sets the time in seconds it takes when user should no longer be active,
		/// before <see cref="UserIdleEventHandler"/> fires. This resets
		/// <see cref="ElapsedIdleTimeInSeconds"/>.
		/// </summary>
		[RPC]
		int IdleTimeoutInSeconds { get; set; }

		/// <summary>
		/// Gets or sets the time in seconds that the timer waits after showing
		/// the idle-timeout dialog and doing idle related actions
		/// (for example quitting the browser application).
		/// </summary>
		[RPC]
		int IdleImminentTimeoutInSeconds { get; set; }


		/// <summary>
		/// Triggers as if user activity was detected by underlying platform specific
		/// implementation.
		/// </summary>
		[RPC]
		void SetUserActive();

		/// <summary>
		/// Triggers as if the user was idle but was not actually idle.
		/// This resets the idle timeout.
		/// </summary>
		[RPC]
		void SetUserIdle();


		/// <summary>
		/// Fired when user got idle for the specified time
		/// with <see cref="IdleTimeoutInSeconds"/> or by explicitly calling
		/// <see cref="SetUserIdle"/>. This resets the
		/// idle timeout but <see cref="IsUserIdle"/> stays <see langword="true"/>
		/// (until <see cref="UserActive"/> is fired).
		/// </summary>
		[RPC]
		event UserIdleEventHandler UserIdle;

		/// <summary>
		/// Fired when user explicitly triggered
		/// <see cref="SetUserActive"/> or user activity was detected.
		/// </summary>
		[RPC]
		event UserActiveEventHandler UserActive;

		/// <summary>
		/// Fired when user should be idle very soon. This allows to show
		/// any dialog or reminder to the user to prevent/cancel idle from
		/// <see cref="UserIdle"/> and restarting the idle timeout.
		/// </summary>
		[RPC]
		event UserIdleImminentEventHandler UserIdleImminent;

		/// <summary>
		/// Fired when user should no longer be idle very soon, e.g.
		/// activity was detected or <see cref="SetUserActive"/> was called.
		/// Hide any dialogs here that was shown from <see cref="UserIdleImminent"/>.
		/// </summary>
		[RPC]
		event UserIdleImminentRemovedEventHandler UserIdleImminentRemoved;

		/// <summary>
		/// Fired when user activity was detected.
		/// </summary>
		[RPC]
		event UserActiveEventHandler UserActivityDetected;


		/// <summary>
		/// Adds an external <see cref="System.ComponentModel.INotifyPropertyChanged"/> object to track.
		/// GarmeVan will detect changes for the specified property on the object and triggers
		/// user activity. The reset of property values won't trigger user activity.
		/// </summary>
		/// <param name="source">The activity source configuration.</param>
		[RPC]
		void AddActivitySource(ActivitySourceConfig source);
	}
}
