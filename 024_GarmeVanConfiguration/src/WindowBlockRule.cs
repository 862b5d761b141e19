/*
 * Pairs a window filter with a block config to form a rule that can be compared and sorted against
 * other window rules. Sorting first uses IWindowRuleEx.CompareTo and then ranks Deny rules ahead
 * of the rest. Equality checks the block config first, then the filter, the priority and the once
 * flag.
 */
namespace GarmeVan.Configuration
{
    using System;


    public class WindowBlockRule : IWindowRule, IEquatable<WindowBlockRule>, IComparable<IWindowRule>,
        IComparable<WindowBlockRule>
    {
        public WindowBlockRule()
        {
            this.BlockConfig = new WindowBlockConfig();
        }

        public bool Equals(WindowBlockRule other)
        {
            return this.BlockConfig.Equals(other.BlockConfig) && this.Equals((IWindowRule)other);
        }

        public bool Equals(IWindowRule other)
        {
            // object.Equals lets either Filter be null. MaxNumberOfCloseTries,
            // RecheckTimeInMilliseconds and InactiveForLimitedUser are not compared.
            return this.UseOnlyOnce == other.UseOnlyOnce && this.Priority == other.Priority
                && object.Equals(this.Filter, other.Filter);
        }

        public int CompareTo(IWindowRule other)
        {
            var baseValue = IWindowRuleEx.CompareTo(this, other);
            if (baseValue != 0)
            {
                return baseValue;
            }

            // A rule that is not a block rule has no handling mode to rank by, so the shared
            // result of 0 stands.
            var otherRule = other as WindowBlockRule;
            if (otherRule == null)
            {
                return baseValue;
            }

            var targetRuleIsBlocker = this.BlockConfig.WindowHandlingMode == WindowHandlingMode.Deny;
            var comparedRuleIsBlocker = otherRule.BlockConfig.WindowHandlingMode == WindowHandlingMode.Deny;

            // Deny sorts first. Deny against Allow returns -1, Allow against Deny returns 1, and
            // two rules of the same kind tie at 0.
            if (targetRuleIsBlocker)
            {
                if (comparedRuleIsBlocker)
                {
                    return 0;
                }

                return -1;
            }

            if (comparedRuleIsBlocker)
            {
                return 1;
            }

            return 0;
        }

        public int CompareTo(WindowBlockRule other)
        {
            return this.CompareTo((IWindowRule)other);
        }

        public override string ToString()
        {
            // Any mode other than Allow also shows the close method; an Allow rule prints only the
            // mode and the filter.
            if (this.BlockConfig.WindowHandlingMode != WindowHandlingMode.Allow)
            {
                return string.Format(Properties.Resources.WindowblockRuleFormatStringFull, this.BlockConfig.WindowHandlingMode, this.BlockConfig.WindowCloseMethod, this.Filter);
            }

            return string.Format(Properties.Resources.WindowblockRuleFormatStringAllowRule, WindowHandlingMode.Allow, this.Filter);
        }

        public WindowBlockConfig BlockConfig { get; set; }

        public WindowFilter Filter { get; set; }

        public bool InactiveForLimitedUser { get; set; }

        public long MaxNumberOfCloseTries { get; set; }

        public long Priority { get; set; }

        public long RecheckTimeInMilliseconds { get; set; }

        public bool UseOnlyOnce { get; set; }
    }
}
