/// <summary>
/// Declares cursor contracts: an untyped cursor, a typed cursor that can also flush, and providers
/// that hand either out.
/// </summary>
internal interface ICursor
{
    bool IsReady();
    object Current { get; }
    void Reset();
}

internal interface IFlushable
{
    void Flush();
}

internal interface ITypedCursor<T> : ICursor, IFlushable
{
    new T Current { get; }
}

internal interface ISourceProvider
{
    ICursor GetSource();
}

internal interface ICursorProvider<T> : ISourceProvider
{
    ITypedCursor<T> GetEnumerator();
}
