/*
 * Wraps a sequence of disposable items so it can be enumerated and disposed as one object; the
 * static class offers factory and extension shortcuts that call the same constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GarmeVan.Common
{
    public static class MultiDisposable
    {
        public static MultiDisposable<TType> From<TType>(IEnumerable<TType> disposables)
            where TType : IDisposable
        {
            return new MultiDisposable<TType>(disposables);
        }

        public static MultiDisposable<TType> ToMultiDisposable<TType>(this IEnumerable<TType> disposables)
            where TType : IDisposable
        {
            return new MultiDisposable<TType>(disposables);
        }
    }

    public class MultiDisposable<TType> : IDisposable, IEnumerable<TType>, IEnumerable
        where TType : IDisposable
    {
        private readonly IEnumerable<TType> disposables;

        public MultiDisposable(IEnumerable<TType> disposables)
        {
            // The sequence is stored as given, so a lazy query is evaluated again by every
            // Dispose, enumeration and Length call.
            this.disposables = disposables;
        }

        public static MultiDisposable<TType> From(IEnumerable<TType> disposables)
        {
            return new MultiDisposable<TType>(disposables);
        }

        public void Dispose()
        {
            // Disposes in sequence order; if one item throws, the remaining ones are not disposed.
            // Calling Dispose twice disposes every item again.
            foreach (var disposable in disposables)
            {
                disposable.Dispose();
            }
        }

        public IEnumerator<TType> GetEnumerator()
        {
            return disposables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return disposables.GetEnumerator();
        }

        /// <summary>
        /// Enumerable.Count walks the whole sequence unless it is a collection with its own count.
        /// </summary>
        public int Length => disposables.Count();
    }
}
