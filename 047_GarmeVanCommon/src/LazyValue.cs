/*
 * Attaches a name-to-value cache to any object without changing its class. A ConditionalWeakTable
 * maps each source object, by reference, to a LazyValueHost holding a dictionary, and the host
 * lives only as long as its source. The static overloads take the key from the caller's member
 * name via CallerMemberName, so a property calling LazyValue.Get(this, ...) caches under its own
 * name. Get runs the generator once per name and keeps the result, even null; Set overwrites it
 * and Clear removes it so the next Get regenerates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GarmeVan.Common
{
    public static class LazyValue
    {
        static readonly ConditionalWeakTable<object, LazyValueHost> _value = new ConditionalWeakTable<object, LazyValueHost>();

        public static LazyValueHost Of(object source)
        {
            // GetOrCreateValue builds a host with its parameterless constructor on first use; a
            // null source throws ArgumentNullException.
            return _value.GetOrCreateValue(source);
        }

        public static TValue Get<TValue>(object source, Func<TValue> generator, [CallerMemberName] string propertyName = null)
        {
            return Of(source).Get(generator, propertyName);
        }

        public static void Set(object source, object value, [CallerMemberName] string propertyName = null)
        {
            Of(source).Set(value, propertyName);
        }

        public static void Clear(object source, [CallerMemberName] string propertyName = null)
        {
            Of(source).Clear(propertyName);
        }

        /// <summary>
        /// These overloads skip the table lookup for callers already holding a host from Of.
        /// </summary>
        public static TValue Get<TValue>(LazyValueHost source, Func<TValue> generator, [CallerMemberName] string propertyName = null)
        {
            return source.Get(generator, propertyName);
        }

        public static void Set(LazyValueHost source, object value, [CallerMemberName] string propertyName = null)
        {
            source.Set(value, propertyName);
        }

        public static void Clear(LazyValueHost source, [CallerMemberName] string propertyName = null)
        {
            source.Clear(propertyName);
        }

        public class LazyValueHost
        {
            readonly Dictionary<string, object> _data = new Dictionary<string, object>();

            public TValue Get<TValue>(Func<TValue> generator, [CallerMemberName]string propertyName = null)
            {
                // The generator runs inside the lock, so a concurrent Get on the same host waits
                // for it to finish.
                lock (this)
                {
                    object value;
                    if (!_data.TryGetValue(propertyName, out value))
                    {
                        value = generator();
                        _data.Add(propertyName, value);
                    }

                    // A value stored under the same name with another type, for example through
                    // Set, makes this cast throw.
                    return (TValue)value;
                }
            }

            public void Set(object value, [CallerMemberName]string propertyName = null)
            {
                lock (this)
                {
                    _data[propertyName] = value;
                }
            }

            public void Clear([CallerMemberName]string propertyName = null)
            {
                lock (this)
                {
                    // Removing an absent name does nothing.
                    _data.Remove(propertyName);
                }
            }
        }
    }
}
