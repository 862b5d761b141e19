using System.Threading;

internal sealed class KeyCacheEntry
{
    public readonly string Key;

    public readonly LinkedEntry Loader;

    public readonly KeyCache State;

    public KeyCacheEntry(string fileName, LinkedEntry iterativeEncryptor, KeyCache reader)
    {
        Key = fileName;
        Loader = iterativeEncryptor;
        State = reader;
    }

    ~KeyCacheEntry()
    {
        object obj = this.State.SyncRoot;
        bool gotLock = false;
        try
        {
            Monitor.Enter(obj, ref gotLock);
            if (!this.State.IsFailed)
            {
                this.State.KeyBytes = KeyStore.CEKjuTGyxpPAFj(Key);
                this.State.IsFailed = true;
                KeyStore.nFtYqqbQex38TpwqPc(Key);
            }
        }
        finally
        {
            if (gotLock)
            {
                Monitor.Exit(obj);
            }
        }
    }
}
