internal sealed class KeyCache
{
    public byte[] KeyBytes;

    public bool IsLoaded;

    public bool IsFailed;

    public readonly object SyncRoot = new object();
}
