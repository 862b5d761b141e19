/*
 * Holds one include, exclude or unset choice per resource type for a rule and decides whether a
 * request of a given type falls under it. IsMatch calls HasSetTypes first: with nothing set, every
 * type matches; otherwise each field is compared against one expected value derived from all the
 * fields.
 */
namespace GarmeVan.Adblock.Rules
{
    public class ResourceTypes
    {
        public ExcludeIncludeOption Script;
        public ExcludeIncludeOption Image;
        public ExcludeIncludeOption StyleSheet;
        public ExcludeIncludeOption Object;
        public ExcludeIncludeOption XmlHttpRequest;
        public ExcludeIncludeOption SubDocument;
        public ExcludeIncludeOption Ping;
        public ExcludeIncludeOption Websocket;
        public ExcludeIncludeOption WebRTC;
        public ExcludeIncludeOption Font;
        public ExcludeIncludeOption Media;
        public ExcludeIncludeOption Other;
        /// <summary>
        /// Returns true as soon as any of the twelve fields differs from Unset.
        /// </summary>
        public bool HasSetTypes()
        {
            if (this.Script != ExcludeIncludeOption.Unset || this.Image != ExcludeIncludeOption.Unset || this.StyleSheet != ExcludeIncludeOption.Unset || this.Object != ExcludeIncludeOption.Unset || this.XmlHttpRequest != ExcludeIncludeOption.Unset || this.SubDocument != ExcludeIncludeOption.Unset || this.Ping != ExcludeIncludeOption.Unset || this.Websocket != ExcludeIncludeOption.Unset || this.WebRTC != ExcludeIncludeOption.Unset || this.Font != ExcludeIncludeOption.Unset || this.Media != ExcludeIncludeOption.Unset)
            {
                return true;
            }
            return this.Other != ExcludeIncludeOption.Unset;
        }
        public bool IsMatch(ResourceType resourceType)
        {
            if (!this.HasSetTypes())
            {
                return true;
            }
            // a rule that only excludes types matches every type it does not exclude
            ExcludeIncludeOption matching = (this.Script == ExcludeIncludeOption.Include || this.Image == ExcludeIncludeOption.Include || this.StyleSheet == ExcludeIncludeOption.Include || this.Object == ExcludeIncludeOption.Include || this.XmlHttpRequest == ExcludeIncludeOption.Include || this.SubDocument == ExcludeIncludeOption.Include || this.Ping == ExcludeIncludeOption.Include || this.Websocket == ExcludeIncludeOption.Include || this.WebRTC == ExcludeIncludeOption.Include || this.Font == ExcludeIncludeOption.Include || this.Media == ExcludeIncludeOption.Include || this.Other == ExcludeIncludeOption.Include) ? ExcludeIncludeOption.Include : ExcludeIncludeOption.Unset;
            // Example: Script Include and Image Exclude give matching Include, so Script matches
            // while Image and an unset Font do not. With only Image Exclude, matching is Unset, so
            // Image fails and Font passes. Once any type is included, Exclude entries add nothing,
            // since only Include fields can equal matching.
            switch (resourceType)
            {
                case ResourceType.Script:
                    return this.Script == matching;
                case ResourceType.Image:
                    return this.Image == matching;
                case ResourceType.StyleSheet:
                    return this.StyleSheet == matching;
                case ResourceType.Object:
                    return this.Object == matching;
                case ResourceType.XmlHttpRequest:
                    return this.XmlHttpRequest == matching;
                case ResourceType.SubDocument:
                    return this.SubDocument == matching;
                case ResourceType.Ping:
                    return this.Ping == matching;
                case ResourceType.Websocket:
                    return this.Websocket == matching;
                case ResourceType.WebRTC:
                    return this.WebRTC == matching;
                case ResourceType.Font:
                    return this.Font == matching;
                case ResourceType.Media:
                    return this.Media == matching;
                case ResourceType.Other:
                    return this.Other == matching;
                // A resource type with no field here never matches a rule that sets any type.
                default:
                    return false;
            }
        }
    }
}
