/*
 * Abstract base for parsed filter rules that keeps the source text and a settings object, which
 * only subclasses can assign. ToString returns the source line unless a subclass overrides it.
 */
namespace GarmeVan.Adblock.Rules
{
    public abstract class Rule
    {
        /// <summary>
        /// Stays null until a subclass constructor sets it through the protected setter.
        /// </summary>
        private RuleSettings settings;
        private readonly string originalLine;
        public abstract bool IsGeneric
        {
            get;
        }
        public abstract bool IsException
        {
            get;
        }
        protected Rule(string originalLine)
        {
            this.originalLine = originalLine;
        }
        public RuleSettings Settings
        {
            get
            {
                return this.settings;
            }
            protected set
            {
                this.settings = value;
            }
        }
        public string OriginalLine
        {
            get
            {
                return this.originalLine;
            }
        }
        public override string ToString()
        {
            return this.OriginalLine;
        }
    }
}
