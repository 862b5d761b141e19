/*
 * Binds a query object to one element and remembers the last successful result, so repeated reads
 * can skip the COM lookup. Get runs under a lock and returns the stored result when cache use is
 * allowed; otherwise it queries through the ValueQueryable and stores any success. The value
 * properties are shortcuts over Get with fixed settings. The untyped base and the typed subclass
 * each keep their own stored result.
 */
namespace GarmeVan.UIAutomation.ValueQuery
{
    public abstract class ValueQueryableView
    {
        protected readonly UIAutomationElement element;
        protected readonly ValueQueryable valueQueryable;
        /// <summary>
        /// Kept until a later success overwrites it; failures never clear it.
        /// </summary>
        private ValueQueryResult<object> cachedValueResult;

        public ValueQueryableView(UIAutomationElement element, ValueQueryable valueQueryable)
        {
            this.element = element;
            this.valueQueryable = valueQueryable;
        }

        public ValueQueryResult<object> Get(ValueQuerySettings querySettings = null)
        {
            querySettings = querySettings ?? ValueQuerySettings.Default;

            lock (this)
            {
                if (querySettings.UseCache)
                {
                    // The stored result is checked before any COM query, so with Default or
                    // CacheOnly settings a value read once is returned again even if the element
                    // has changed since.
                    if (cachedValueResult?.HasValue ?? false)
                        return cachedValueResult;
                }

                var result = valueQueryable.Get(element, querySettings);
                if (result.HasValue)
                    cachedValueResult = ValueQueryResult<object>.FromResult(true, result.Value);
                return result;
            }
        }

        /// <summary>
        /// CurrentOnly skips the stored result and queries live, but a success still replaces the
        /// stored one.
        /// </summary>
        public object CurrentValue => Get(ValueQuerySettings.CurrentOnly).Value;

        public object CachedValue => Get(ValueQuerySettings.CacheOnly).Value;

        public object Value => Get(ValueQuerySettings.Default).Value;

        public ValueQueryResult<object> RawCurrentValue => Get(ValueQuerySettings.CurrentOnly);

        public ValueQueryResult<object> RawCachedValue => Get(ValueQuerySettings.CacheOnly);

        public ValueQueryResult<object> RawValue => Get(ValueQuerySettings.Default);
    }

    public abstract class ValueQueryableView<T> : ValueQueryableView
    {
        /// <summary>
        /// This is separate from the base class field; the typed Get reads and writes only this
        /// one.
        /// </summary>
        private ValueQueryResult<T> cachedValueResult;

        protected ValueQueryableView(UIAutomationElement element, ValueQueryable valueQueryable) : base(element, valueQueryable)
        {
        }

        public virtual ValueQueryResult<T> Get(ValueQuerySettings querySettings = null)
        {
            querySettings = querySettings ?? ValueQuerySettings.Default;

            lock (this)
            {
                if (querySettings.UseCache)
                {
                    if (cachedValueResult?.HasValue ?? false)
                        return cachedValueResult;
                }

                var result = valueQueryable.Get<T>(element, querySettings);
                if (result.HasValue)
                    cachedValueResult = ValueQueryResult<T>.FromResult(true, result.Value);
                return result;
            }
        }

        public virtual T CurrentValue => Get(ValueQuerySettings.CurrentOnly).Value;

        public virtual T CachedValue => Get(ValueQuerySettings.CacheOnly).Value;

        public virtual T Value => Get(ValueQuerySettings.Default).Value;

        public ValueQueryResult<T> RawCurrentValue => Get(ValueQuerySettings.CurrentOnly);

        public ValueQueryResult<T> RawCachedValue => Get(ValueQuerySettings.CacheOnly);

        public ValueQueryResult<T> RawValue => Get(ValueQuerySettings.Default);

        /// <summary>
        /// Converts by running a live query each time, so a failure yields default(T) rather than
        /// an exception.
        /// </summary>
        public static implicit operator T(ValueQueryableView<T> result) => result.CurrentValue;
    }

    public abstract class ValueQueryableView<T, TValueQueryable> : ValueQueryableView<T> where TValueQueryable : ValueQueryable
    {
        protected ValueQueryableView(UIAutomationElement element, TValueQueryable valueQueryable) : base(element, valueQueryable)
        {
        }

        /// <summary>
        /// Converts the same way, through a live query of CurrentValue.
        /// </summary>
        public static implicit operator T(ValueQueryableView<T, TValueQueryable> result) => result.CurrentValue;
    }
}
