/*
 * Keeps a dictionary produced by a loader callback and serves lookups from it, reloading the whole
 * dictionary when it is older than the timeout or when a looked-up entry is missing or fails the
 * integrity check. Before each reload, every old value is passed to the free callback. All access
 * is serialized by locking the instance.
 */
using System;
using System.Collections.Generic;

namespace GarmeVan.Common.Module
{
    public class TimedCache<TData, TId>
    {
        private readonly Func<Dictionary<TId, TData>> _dataGetter;
        private readonly Func<TData, bool> _integrityChecker;
        private readonly TimeSpan _cacheTimeout;
        private readonly Action<TData> _cachedDataFreeAction;
        private DateTime _timestamp;
        private Dictionary<TId, TData> _cachedData;

        public TimedCache(Func<Dictionary<TId, TData>> dataGetter, TimeSpan cacheTimeout, Func<TData, bool> integrityChecker = null, Action<TData> cachedDataFreeAction = null)
        {
            _dataGetter = dataGetter;
            _cacheTimeout = cacheTimeout;
            if (integrityChecker == null)
            {
                integrityChecker = data => true;
            }
            _integrityChecker = integrityChecker;
            if (cachedDataFreeAction == null)
            {
                cachedDataFreeAction = data => { };
            }
            _cachedDataFreeAction = cachedDataFreeAction;
        }

        public TData this[TId id]
        {
            get
            {
                lock(this)
                {
                    var now = DateTime.UtcNow;
                    // Example with a five-minute timeout: data loaded at 10:00 and looked up at
                    // 10:06 is reloaded first; null _cachedData forces the first load.
                    if (now - _timestamp > _cacheTimeout || null == _cachedData)
                        Refresh(now);
                    TData data;
                    // A missing id, or an integrity check that returns false or throws, triggers
                    // one more reload, which also restarts the timeout; if the id is still absent,
                    // the indexer throws KeyNotFoundException.
                    if (!_cachedData.TryGetValue(id, out data) || !Check(data))
                    {
                        Refresh(now);
                        _cachedData.TryGetValue(id, out data);
                    }
                    return _cachedData[id];
                }
            }
        }

        private bool Check(TData data)
        {
            try
            {
                return _integrityChecker(data);
            }
            catch
            {
                return false;
            }
        }

        private void Refresh(DateTime now)
        {
            lock(this)
            {
                // Old values are freed before the loader runs, so values returned by earlier
                // lookups may already have been freed.
                if (_cachedData != null)
                {
                    foreach (var data in _cachedData.Values)
                        _cachedDataFreeAction(data);
                }
                _cachedData = _dataGetter();
                _timestamp = now;
            }
        }
    }
}
