/*
 * A plain window rule: a filter with a priority and a once flag, ordered only by
 * IWindowRuleEx.CompareTo and printed as its filter's text.
 */
namespace GarmeVan.Configuration
{


    public class WindowRule : IWindowRule
    {
        public WindowFilter Filter { get; set; }

        public long Priority { get; set; }

        public bool UseOnlyOnce { get; set; }

        public bool Equals(IWindowRule other)
        {
            // Filter must be set here, because it is compared through its own Equals rather than
            // with a null-tolerant call.
            return this.UseOnlyOnce == other.UseOnlyOnce && this.Priority == other.Priority
                && this.Filter.Equals(other.Filter);
        }

        public int CompareTo(IWindowRule other)
        {
            return IWindowRuleEx.CompareTo(this, other);
        }

        public override string ToString()
        {
            return this.Filter.ToString();
        }
    }
}
