/*
 * Forwards IArrayPool calls to a private pool of its own and pads each rental request.
 */
using System.Buffers;

namespace Dralevio.Framework.Buffers
{
    using System.Diagnostics;

    public sealed class ArrayPoolWrapper100Kx250<T> : IArrayPool<T>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ArrayPool<T> _innerPool;

    public ArrayPoolWrapper100Kx250()
    {
        _innerPool = ArrayPool<T>.Create(100 * 1024, 250);
    }

    public T[] Rent(int minimumLength)
    {
        // Asks for 200 extra elements, so Rent(1000) requests 1200 and the array returned is at
        // least 1200 long.
        return _innerPool.Rent(minimumLength + 200);
    }

    public void Return(T[] array, bool clearArray = false)
    {
        _innerPool.Return(array, clearArray);
    }
}
}
