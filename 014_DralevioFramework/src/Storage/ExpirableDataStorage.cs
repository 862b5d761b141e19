/*
 * An in-memory key-value cache whose entries expire a fixed age after they were stored, or after
 * their last read when access prolongs life. A non-positive expiration age turns the cache off: no
 * dictionary is created, Set does nothing and TryGetValue always misses. Reads and writes lock the
 * dictionary and first sweep expired entries, but a sweep runs at most once per
 * removeExpiredInterval. Each swept value is passed to the optional callback. Expired entries not
 * yet swept are still hidden by the expiry check on each read.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

#endregion

namespace Dralevio.Framework.Storage
{
    public class ExpirableDataStorage<TKey, TValue>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _accessProlongsItemLife;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TimeSpan                                      _expirationAge;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<TKey, Storage>            _dictionary;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TimeSpan                             _removeExpiredInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Action<TValue>                       _postRemovedAction;

        /// <summary>
        /// Set at construction, so with a positive interval the first sweep waits a full interval.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime                                      _lastExpiredTime = DateTime.UtcNow;

        /// <summary>
        /// A mutable holder, so a read can refresh the timestamp in place without replacing the
        /// dictionary entry.
        /// </summary>
        private sealed class Storage
        {
            private DateTime             _time;
            private TValue               _value;
            public          DateTime             GetTime() => _time;

            public void SetTime(DateTime value)
            {
                _time = value;
            }

            public TValue GetValue() => _value;

            public void SetValue(TValue value)
            {
                _value = value;
            }

            /// <summary>
            /// Expired when the stamp plus the age is before time, or when the stamp lies after
            /// time. For example, with an entry stored at 10:00 and an age of 5 minutes, it is live
            /// at 10:04 and expired at 10:06.
            /// </summary>
            public bool IsExpired(TimeSpan expiredAge, DateTime time) => GetTime() > time || GetTime() + expiredAge < time;
        }

        /// <summary>
        /// An interval of zero makes every read or write sweep the whole dictionary.
        /// </summary>
        public ExpirableDataStorage(
            TimeSpan expirationAge,
            bool     accessProlongsItemLife = false,
            Action<TValue> postRemovedAction = null)
            : this(expirationAge, removeExpiredInterval: TimeSpan.Zero, accessProlongsItemLife, postRemovedAction)
        {

        }

        public ExpirableDataStorage(
            TimeSpan expirationAge,
            TimeSpan removeExpiredInterval,
            bool     accessProlongsItemLife = false,
            Action<TValue> postRemovedAction = null)
        {
            // Only the interval is validated. A non-positive expiration age is allowed and means
            // the cache is disabled.
            Microsoft.Requires.Range(removeExpiredInterval.Ticks >= 0, nameof(removeExpiredInterval), null);

            _expirationAge         = expirationAge;

            if (_expirationAge.Ticks > 0)
            {
                _dictionary = new Dictionary<TKey, Storage>(capacity: 10);
            }

            _removeExpiredInterval = removeExpiredInterval;
            _postRemovedAction     = postRemovedAction;
            _accessProlongsItemLife     = accessProlongsItemLife;
        }

        public bool TryGetValue(TKey key, out TValue data)
        {
            data = default;

            if (_expirationAge.Ticks <= 0)
            {
                return false;
            }

            lock (_dictionary)
            {
                RemoveExpired();

                // The expiry check is repeated because the sweep above may have been skipped by
                // the interval.
                if (_dictionary.TryGetValue(key, out var storage) && !storage.IsExpired(_expirationAge, DateTime.UtcNow))
                {
                    // Sliding expiration: refreshing the stamp restarts the age from this read.
                    if (_accessProlongsItemLife)
                    {
                        storage.SetTime(DateTime.UtcNow);
                    }

                    data = storage.GetValue();
                    return true;
                }
            }

            return false;
        }

        public void Set(TKey key, TValue data)
        {
            if (_expirationAge.Ticks <= 0)
            {
                return;
            }

            lock (_dictionary)
            {
                RemoveExpired();

                // A new holder replaces any existing entry for the key, and the replaced value is
                // not passed to the removal callback.
                var storage = new Storage();
                storage.SetTime(DateTime.UtcNow);
                storage.SetValue(data);
                _dictionary[key] = storage;
            }
        }

        public int Count
        {
            get
            {
                if (_dictionary == null)
                {
                    return 0;
                }

                // Includes expired entries that have not been swept yet.
                lock (_dictionary)
                {
                    return _dictionary.Count;
                }
            }
        }

        /// <summary>
        /// Runs under the dictionary lock taken by TryGetValue and Set. For example, with a
        /// 1-minute interval and the last sweep at 10:00:00, calls before 10:01:00 return here at
        /// once.
        /// </summary>
        private void RemoveExpired()
        {
            var now = DateTime.UtcNow;

            if (_lastExpiredTime + _removeExpiredInterval > now)
            {
                return;
            }

            _lastExpiredTime = now;

            // Keys are copied to an array because removing from a Dictionary while enumerating its
            // Keys would throw.
            foreach (var key in _dictionary.Keys.ToArray())
            {
                var storage = _dictionary[key];
                if (storage.IsExpired(_expirationAge, now))
                {
                    _dictionary.Remove(key);
                    // The callback runs inside the lock, after its entry has been removed.
                    _postRemovedAction?.Invoke(storage.GetValue());
                }
            }
        }
    }
}
