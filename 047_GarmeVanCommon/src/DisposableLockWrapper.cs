/*
 * Ties a ReaderWriterLockSlim hold to a using block: the constructor enters read, upgradeable-read
 * or write mode, and Dispose exits the same mode. The lock is entered as soon as the object is
 * built. ReaderWriterLockSlim has thread affinity, so Dispose must run on the thread that created
 * the wrapper.
 */
using System;
using System.Threading;

namespace GarmeVan.Common
{
    public class DisposableLockWrapper : IDisposable
    {
        readonly ReaderWriterLockSlim readerWriterLock;
        readonly LockType lockType;

        public DisposableLockWrapper(ReaderWriterLockSlim readerWriterLock, LockType lockType)
        {
            this.readerWriterLock = readerWriterLock;
            this.lockType = lockType;

            // A LockType value outside these three cases enters nothing, and Dispose then exits
            // nothing.
            switch (this.lockType)
            {
                case LockType.Read:
                    this.readerWriterLock.EnterReadLock();
                    break;
                case LockType.UpgradeableRead:
                    this.readerWriterLock.EnterUpgradeableReadLock();
                    break;
                case LockType.Write:
                    this.readerWriterLock.EnterWriteLock();
                    break;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Each Dispose exits the lock once more, so Dispose must be called exactly once per
            // wrapper.
            if (disposing)
            {
                switch (this.lockType)
                {
                    case LockType.Read:
                        this.readerWriterLock.ExitReadLock();
                        break;
                    case LockType.UpgradeableRead:
                        this.readerWriterLock.ExitUpgradeableReadLock();
                        break;
                    case LockType.Write:
                        this.readerWriterLock.ExitWriteLock();
                        break;
                }
            }
        }
    }
}
