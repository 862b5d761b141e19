/*
 * Satisfies IArrayPool without pooling: Rent allocates a new array on every call and Return keeps
 * nothing.
 */
using System;
using Microsoft;

namespace Dralevio.Framework.Buffers
{
    using System.Diagnostics;

    public sealed class UnbufferedArrayPool<T> : IArrayPool<T>
    {
        public static readonly UnbufferedArrayPool<T> Default = new UnbufferedArrayPool<T>();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static T[] _empty;

        public T[] Rent(int minimumLength)
        {
            Requires.Range(minimumLength >= 0, nameof(minimumLength));
            if (minimumLength == 0)
            {
                // Zero-length requests share one lazily created empty array, since it holds no
                // elements a caller could alter.
                return _empty ?? (_empty = new T[0]);
            }

            return new T[minimumLength];
        }

        public void Return(T[] array, bool clearArray = false)
        {
            // Only validates the argument; the array is left for the garbage collector.
            Requires.NotNull(array, nameof(array));
        }
    }
}
