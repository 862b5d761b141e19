namespace Dralevio.Common
{
	using System;
	using System.Threading;

	/// <summary>
	/// Responsible for reader lock using with construct.
	/// </summary>
	public struct r_ReaderLock : IDisposable
	{
		private ReaderWriterLock mk_Locker;

		/// <summary>
		/// Creates and locks reader lock using a lock timeout of one day.
		/// </summary>
		/// <param name="ak_Locker">Reader/writer lock.</param>
		public r_ReaderLock(ReaderWriterLock ak_Locker)
			: this(ak_Locker, (int)TimeSpan.FromDays(1).TotalMilliseconds)
		{
		}

		/// <summary>
		/// Creates and locks reader lock using lock timeout.
		/// </summary>
		/// <param name="ak_Locker">Reader/writer lock.</param>
		/// <param name="ai_MillisecondsTimeout">Timeout for locking in milliseconds.</param>
		public r_ReaderLock(ReaderWriterLock ak_Locker, int ai_MillisecondsTimeout)
		{
			if (ak_Locker == null) throw new ArgumentNullException("ak_Locker");
			mk_Locker = ak_Locker;
			ak_Locker.AcquireReaderLock(ai_MillisecondsTimeout);
		}

		/// <summary>
		/// Unlocks reader lock.
		/// </summary>
		public void Dispose()
		{
			mk_Locker.ReleaseReaderLock();
		}
	}
}
