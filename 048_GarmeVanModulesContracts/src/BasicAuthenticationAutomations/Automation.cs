/*
 * Pairs a user name and password with a URL filter that decides which addresses they apply to.
 * Matching, priority and state setup pass straight to the filter, while IsValid also reports false
 * when the filter is null. Equality compares the filter first, then the user name and password
 * with ordinal, case-sensitive comparison.
 */
using System;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.BasicAuthenticationAutomations
{
    public class Automation : IUrlFilter, IEquatable<IUrlFilter>
    {
        public string Password;
        public string UserName;
        /// <summary>
        /// Starts as a new filter; because it is a public field, callers may replace it.
        /// </summary>
        public UrlFilter Filter = new UrlFilter();

        public long Priority
        {
            get
            {
                return this.Filter.Priority;
            }
        }

        public bool IsMatching(Uri uri)
        {
            UrlFilter filter = this.Filter;
            Uri target = uri;
            return filter.IsMatching(target);
        }

        public void EnsureState(Func<string, string> valueExpander)
        {
            UrlFilter filter = this.Filter;
            Func<string, string> expander = valueExpander;
            filter.EnsureState(expander);
        }

        public bool IsValid
        {
            get
            {
                UrlFilter filter = this.Filter;
                if (null == filter)
                {
                    return false;
                }

                return filter.IsValid;
            }
        }

        public bool Equals(IUrlFilter other)
        {
            IUrlFilter candidate = other;
            // The as cast yields null for any IUrlFilter that isn't an Automation, and the typed
            // overload then returns false.
            return this.Equals(candidate as Automation);
        }

        public bool Equals(Automation other)
        {
            Automation candidate = other;
            Automation self = this;
            // Automation defines no == operator, so this is a reference check: the same instance
            // counts as equal without its fields being compared.
            if (candidate == self)
            {
                return true;
            }

            Automation target = other;
            if (null == target)
            {
                return false;
            }

            return this.Filter.Equals(other.Filter) && string.Equals(UserName, other.UserName, StringComparison.Ordinal) && string.Equals(Password, other.Password, StringComparison.Ordinal);
        }
    }
}
