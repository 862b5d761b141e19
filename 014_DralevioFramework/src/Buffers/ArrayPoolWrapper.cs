/*
 * Implements IArrayPool by forwarding each Rent and Return call unchanged to a .NET ArrayPool.
 */
using System.Buffers;

namespace Dralevio.Framework.Buffers
{
    using System.Diagnostics;

    public sealed class ArrayPoolWrapper<T> : IArrayPool<T>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ArrayPool<T> _innerPool;

    /// <summary>
    /// Without an argument the wrapper uses ArrayPool&lt;T&gt;.Shared, the process-wide pool.
    /// </summary>
    public ArrayPoolWrapper() : this(ArrayPool<T>.Shared)
    {
    }

    public ArrayPoolWrapper(ArrayPool<T> innerPool)
    {
        _innerPool = innerPool;
    }

    public T[] Rent(int minimumLength)
    {
        return _innerPool.Rent(minimumLength);
    }

    public void Return(T[] array, bool clearArray = false)
    {
        _innerPool.Return(array, clearArray);
    }
}
}
