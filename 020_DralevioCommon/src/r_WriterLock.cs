namespace Dralevio.Common
{
	using System;
	using System.Threading;

	/// <summary>
	/// Holds the writer lock of a ReaderWriterLock until disposed; taken inside a reader lock it
	/// upgrades that lock and restores it afterwards.
	/// </summary>
	public struct r_WriterLock : IDisposable
	{
		private ReaderWriterLock mk_Locker;
		private LockCookie mr_Cookie;
		private bool mb_Upgraded;

		public r_WriterLock(ReaderWriterLock ak_Locker)
			: this(ak_Locker, (int)TimeSpan.FromDays(1).TotalMilliseconds)
		{
		}

		public r_WriterLock(ReaderWriterLock ak_Locker, int ai_MillisecondsTimeout)
		{
			if (ak_Locker == null) throw new ArgumentNullException("ak_Locker");
			mk_Locker = ak_Locker;
			mb_Upgraded = ak_Locker.IsReaderLockHeld;
			mr_Cookie = default(LockCookie);
			if (mb_Upgraded)
				mr_Cookie = ak_Locker.UpgradeToWriterLock(ai_MillisecondsTimeout);
			else
				ak_Locker.AcquireWriterLock(ai_MillisecondsTimeout);
		}

		public void Dispose()
		{
			if (mb_Upgraded)
				mk_Locker.DowngradeFromWriterLock(ref mr_Cookie);
			else
				mk_Locker.ReleaseWriterLock();
		}
	}
}
