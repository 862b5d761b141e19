/*
 * Decides whether a URL may reach the object model by looking it up in the filters held by the URL
 * filter base class. Filter values are expanded through the environment.
 */
namespace GarmeVan.Modules.ObjectModelAccess
{
    public class ObjectModelAccess : GarmeVan.Modules.WebFilter.UrlFilterHandlerBase<GarmeVan.Modules.Contracts.ObjectModelAccess.ObjectModelUrlFilter>, GarmeVan.Modules.Contracts.ObjectModelAccess.IObjectModelAccess
    {
        private readonly GarmeVan.Modules.Contracts.Environment.IEnvironment environment;

        public ObjectModelAccess(GarmeVan.Modules.Contracts.Environment.IEnvironment environment)
        {
            this.environment = environment;
        }

        /// <summary>
        /// Falls back to the raw value when there is no environment or when Expand returns null, so
        /// a non-null value is never turned into null here.
        /// </summary>
        protected override string ExpandValue(string value)
        {
            string expanded = null;
            if ((this.environment != null))
            {
                expanded = this.environment.Expand(value, null);
            }

            if ((expanded == null))
            {
                expanded = value;
            }

            return expanded;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// A URL with no matching filter is denied; access needs both a filter and HasAccess set on
        /// it.
        /// </summary>
        public bool MustGrantAccess(string url)
        {
            GarmeVan.Modules.Contracts.ObjectModelAccess.ObjectModelUrlFilter filter = this.GetFilterForUrl(url);
            return ((filter != null) && filter.HasAccess);
        }
    }
}
