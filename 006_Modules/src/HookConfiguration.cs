/*
 * Holds hook settings: a communication window handle, a print-dialog flag fixed at construction,
 * and a changeable hide-cursor flag. All access goes through one recursive reader-writer lock.
 * Callers batch changes inside Lock(); disposing the returned object releases the lock and then
 * raises ConfigurationChanged, so handlers run with the lock free. Write serializes the three
 * values only when something changed since the last write.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using GarmeVan.Common;
using GarmeVan.HookApplicator;
using GarmeVan.Modules.Hook;

internal sealed class HookConfiguration : IHookConfiguration, IDisposable, INativeInterProcessHookConfiguration
{
    private readonly nint targetWindowHandle;

    private readonly bool printDialogsHooked;

    /// <summary>
    /// Recursion is supported so a thread holding Lock() can still set HideCursor, which takes the
    /// write lock again.
    /// </summary>
    private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

    /// <summary>
    /// Starts true so the first Write always emits the record.
    /// </summary>
    private bool isDirty = true;

    private bool cursorHidden;

    private ConfigurationChangedEventHandler configurationChanged;


    public HookConfiguration(nint communicationTargetWindowHandle, bool hookPrintDialogs)
    {
        targetWindowHandle = communicationTargetWindowHandle;
        printDialogsHooked = hookPrintDialogs;
    }

    public IDisposable Lock()
    {
        return new WriteLockReleaser(this, rwLock.ObtainWriteLock());
    }

    public int NativeStructureSize
    {
        get
        {
            // 8 + 1 + 1 = 10 bytes, matching what Write emits: the handle as Int64, then two flag
            // bytes.
            return Marshal.SizeOf(typeof(long)) + Marshal.SizeOf(typeof(byte)) + Marshal.SizeOf(typeof(byte));
        }
    }

    public event ConfigurationChangedEventHandler ConfigurationChanged
    {
        add
        {
            ConfigurationChangedEventHandler current = configurationChanged;
            ConfigurationChangedEventHandler expected;
            // Subscribes without a lock: it keeps retrying the combine until no other thread has
            // replaced the delegate between the read and the CompareExchange.
            do
            {
                expected = current;
                ConfigurationChangedEventHandler updated = (ConfigurationChangedEventHandler)Delegate.Combine(expected, value);
                current = Interlocked.CompareExchange(ref configurationChanged, updated, expected);
            }
            while ((object)current != expected);
        }
        remove
        {
            ConfigurationChangedEventHandler current = configurationChanged;
            ConfigurationChangedEventHandler expected;
            do
            {
                expected = current;
                ConfigurationChangedEventHandler updated = (ConfigurationChangedEventHandler)Delegate.Remove(expected, value);
                current = Interlocked.CompareExchange(ref configurationChanged, updated, expected);
            }
            while ((object)current != expected);
        }
    }

    public void Write(System.IO.BinaryWriter writer)
    {
        using (rwLock.ObtainWriteLock())
        {
            // Nothing is written when clean, so the writer receives either all 10 bytes or none.
            if (!isDirty)
            {
                return;
            }

            isDirty = false;
            writer.Write(((IntPtr)targetWindowHandle).ToInt64());
            writer.Write((byte)(cursorHidden ? 1 : 0));
            writer.Write((byte)(printDialogsHooked ? 1 : 0));
        }
    }

    public void Dispose()
    {
        // After this, any property access or Write throws because the lock is disposed.
        rwLock.Dispose();
    }

    public bool HideCursor
    {
        get
        {
            using (rwLock.ObtainUpgradeableReadLock())
            {
                return cursorHidden;
            }
        }
        set
        {
            using (rwLock.ObtainWriteLock())
            {
                // Setting the same value leaves a clean configuration clean; a pending change
                // stays pending even if the value is set back.
                isDirty = isDirty || !(cursorHidden == value);
                cursorHidden = value;
            }
        }
    }

    public bool HookPrintDialogs
    {
        get
        {
            using (rwLock.ObtainUpgradeableReadLock())
            {
                return printDialogsHooked;
            }
        }
    }

    public nint CommunicationTargetWindowHandle
    {
        get
        {
            using (rwLock.ObtainUpgradeableReadLock())
            {
                return targetWindowHandle;
            }
        }
    }

    private void RaiseConfigurationChanged()
    {
        if (configurationChanged is ConfigurationChangedEventHandler configurationChangedEventHandler)
        {
            configurationChangedEventHandler(this);
        }
    }
    sealed class WriteLockReleaser : IDisposable
    {
        private readonly HookConfiguration owner;
        private readonly IDisposable writeLock;
        public WriteLockReleaser(HookConfiguration owner, IDisposable writeLock)
        {
            this.writeLock = writeLock;
            this.owner = owner;
        }

        public void Dispose()
        {
            // The lock is released before the event fires, so handlers and other threads are not
            // blocked by it.
            writeLock.Dispose();
            owner.RaiseConfigurationChanged();
        }
    }

}
