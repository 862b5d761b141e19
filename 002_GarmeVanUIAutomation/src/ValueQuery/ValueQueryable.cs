/*
 * Reads a value from an element's cached data, its live data, or both in turn, and wraps the
 * outcome in a ValueQueryResult that records whether a value was found and whether it came from
 * the cache. Subclasses supply QueryCached and QueryCurrent, and may override ConvertFromRaw and
 * NullResultIsFailure. Get calls Query once per enabled source and stops at the first success;
 * ValueQuerySettings chooses the sources.
 */
using Newtonsoft.Json;
using System;

namespace GarmeVan.UIAutomation.ValueQuery
{
    public abstract class ValueQueryable
    {
        protected abstract object QueryCached(UIAutomationElement element);

        protected abstract object QueryCurrent(UIAutomationElement element);

        public ValueQueryResult<T> Get<T>(UIAutomationElement element, ValueQuerySettings querySettings = null)
        {
            querySettings = querySettings ?? ValueQuerySettings.Default;

            ValueQueryResult<T> valueResult;

            // The cache is tried first, then the live value, so with Default settings a cache miss
            // or error falls through and one call can run both queries.
            if (querySettings.UseCache)
            {
                valueResult = Query<T>(element, true);
                if (valueResult.HasValue)
                    return valueResult;
            }

            if (querySettings.UseCurrent)
            {
                valueResult = Query<T>(element, false);
                if (valueResult.HasValue)
                    return valueResult;
            }

            // When both sources fail or are disabled, the failure reports FoundInCache false even
            // if the cache was tried.
            return ValueQueryResult<T>.FromFailure(false);
        }

        public ValueQueryResult<object> Get(UIAutomationElement element, ValueQuerySettings querySettings = null)
        {
            return Get<object>(element, querySettings);
        }

        protected virtual object ConvertFromRaw(object rawValue, UIAutomationElement element) => rawValue;

        protected virtual bool NullResultIsFailure => false;

        private ValueQueryResult<T> Query<T>(UIAutomationElement element, bool isCache)
        {
            try
            {
                // Any exception from the query, the checks or the conversion is caught below and
                // becomes a failure for this source, which lets Get try the next one.
                var rawValue = isCache ? QueryCached(element) : QueryCurrent(element);
                if (rawValue == null && NullResultIsFailure)
                    return ValueQueryResult<T>.FromFailure(isCache);

                T resultValue;
                // When NullResultIsFailure is false, a null becomes a success with default(T),
                // e.g. 0 for int.
                if (rawValue == null)
                    resultValue = default;
                else if (typeof(T) != typeof(object) && rawValue is T directValue)
                    resultValue = directValue;
                else
                {
                    // This is a reference comparison with the automation's reserved not-supported
                    // marker, and it only runs on values that were not already T.
                    if (rawValue == element.Automation.ReservedNotSupportedValue)
                        return ValueQueryResult<T>.FromFailure(isCache);
                    resultValue = (T)ConvertFromRaw(rawValue, element);
                }

                return ValueQueryResult<T>.FromResult(isCache, resultValue);
            }
            catch (Exception)
            {
                return ValueQueryResult<T>.FromFailure(isCache);
            }
        }
    }

    /// <summary>
    /// Result of one lookup: HasValue separates success from failure, FoundInCache tells which
    /// source answered, and Value is null on failure.
    /// </summary>
    public class ValueQueryResult
    {
        public readonly bool FoundInCache;
        public readonly bool HasValue;
        public readonly object Value;

        public ValueQueryResult(bool foundInCache, object value)
        {
            FoundInCache = foundInCache;
            Value = value;
            HasValue = true;
        }

        public ValueQueryResult(bool foundInCache)
        {
            FoundInCache = foundInCache;
            HasValue = false;
            Value = null;
        }

        /// <summary>
        /// Lets a JSON deserializer restore all three fields, including a failed result.
        /// </summary>
        [JsonConstructor]
        public ValueQueryResult(bool foundInCache, object value, bool hasValue)
        {
            FoundInCache = foundInCache;
            Value = value;
            HasValue = hasValue;
        }

        /// <summary>
        /// Always builds a successful result with the given value, keeping only the source flag.
        /// </summary>
        public ValueQueryResult<TOther> As<TOther>(TOther newValue) => new ValueQueryResult<TOther>(FoundInCache, newValue);

        /// <summary>
        /// Casts the stored value to TOther; a failed result stays failed.
        /// </summary>
        public ValueQueryResult<TOther> As<TOther>() =>
            HasValue ? new ValueQueryResult<TOther>(FoundInCache, (TOther)Value) : new ValueQueryResult<TOther>(FoundInCache);

        public static ValueQueryResult FromResult(bool foundInCache, object value) => new ValueQueryResult(foundInCache, value);

        public static ValueQueryResult FromFailure(bool foundInCache) => new ValueQueryResult(foundInCache);
    }

    public class ValueQueryResult<T> : ValueQueryResult
    {
        internal ValueQueryResult(bool foundInCache, T value) : base(foundInCache, value)
        {
        }

        internal ValueQueryResult(bool foundInCache) : base(foundInCache)
        {
        }

        /// <summary>
        /// A null stored value becomes default(T), so a failed ValueQueryResult&lt;int&gt; reads as
        /// 0 instead of throwing.
        /// </summary>
        public new T Value => (T)(base.Value ?? default(T));

        public static ValueQueryResult<T> FromResult(bool foundInCache, T value) => new ValueQueryResult<T>(foundInCache, value);

        public static new ValueQueryResult<T> FromFailure(bool foundInCache) => new ValueQueryResult<T>(foundInCache);

        /// <summary>
        /// Returns null for a failed result, so a failure can be told apart from a found default
        /// such as false.
        /// </summary>
        public TNullable? AsNullable<TNullable>() where TNullable : struct, T
        {
            return HasValue ? (TNullable?)(TNullable)(object)Value : null;
        }
    }

    public class ValueQuerySettings
    {
        public readonly bool UseCache;
        public readonly bool UseCurrent;

        /// <summary>
        /// With both flags false, Get queries nothing and always fails.
        /// </summary>
        public ValueQuerySettings(bool useCache = true, bool useCurrent = true)
        {
            UseCache = useCache;
            UseCurrent = useCurrent;
        }

        public static readonly ValueQuerySettings Default = new ValueQuerySettings(true, true);
        public static readonly ValueQuerySettings CacheOnly = new ValueQuerySettings(true, false);
        public static readonly ValueQuerySettings CurrentOnly = new ValueQuerySettings(false, true);
    }
}
