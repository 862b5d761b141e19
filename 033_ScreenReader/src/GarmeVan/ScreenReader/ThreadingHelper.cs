using System;
using System.Threading;

namespace GarmeVan.ScreenReader
{
    /// <summary>
    /// Lock-free event accessors: combine or remove a delegate and retry until no other thread changed the field meanwhile.
    /// </summary>
    internal static class ThreadingHelper
    {
        public static void OptimisticAdd<TDelegate>(ref TDelegate field, TDelegate value)
            where TDelegate : Delegate
        {
            TDelegate current, original = field;
            do
            {
                current = original;
                original = Interlocked.CompareExchange(ref field, (TDelegate)Delegate.Combine(current, value), current);
            }
            while (original != current);
        }

        public static void OptimisticRemove<TDelegate>(ref TDelegate field, TDelegate value)
            where TDelegate : Delegate
        {
            TDelegate current, original = field;
            do
            {
                current = original;
                original = Interlocked.CompareExchange(ref field, (TDelegate)Delegate.Remove(current, value), current);
            }
            while (original != current);
        }
    }
}
