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

    private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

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
            return Marshal.SizeOf(typeof(long)) + Marshal.SizeOf(typeof(byte)) + Marshal.SizeOf(typeof(byte));
        }
    }

    public event ConfigurationChangedEventHandler ConfigurationChanged
    {
        add
        {
            ConfigurationChangedEventHandler configurationChangedEventHandler = configurationChanged;
            ConfigurationChangedEventHandler configurationChangedEventHandler2;
            do
            {
                configurationChangedEventHandler2 = configurationChangedEventHandler;
                ConfigurationChangedEventHandler value2 = (ConfigurationChangedEventHandler)Delegate.Combine(configurationChangedEventHandler2, value);
                configurationChangedEventHandler = Interlocked.CompareExchange(ref configurationChanged, value2, configurationChangedEventHandler2);
            }
            while ((object)configurationChangedEventHandler != configurationChangedEventHandler2);
        }
        remove
        {
            ConfigurationChangedEventHandler configurationChangedEventHandler = configurationChanged;
            ConfigurationChangedEventHandler configurationChangedEventHandler2;
            do
            {
                configurationChangedEventHandler2 = configurationChangedEventHandler;
                ConfigurationChangedEventHandler value2 = (ConfigurationChangedEventHandler)Delegate.Remove(configurationChangedEventHandler2, value);
                configurationChangedEventHandler = Interlocked.CompareExchange(ref configurationChanged, value2, configurationChangedEventHandler2);
            }
            while ((object)configurationChangedEventHandler != configurationChangedEventHandler2);
        }
    }

    public void Write(System.IO.BinaryWriter writer)
    {
        using (rwLock.ObtainWriteLock())
        {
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
            writeLock.Dispose();
            owner.RaiseConfigurationChanged();
        }
    }

}
