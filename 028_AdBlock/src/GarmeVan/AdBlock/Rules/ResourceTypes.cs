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
            switch (resourceType)
            {
                case ResourceType.Script:
                    return this.Script == ExcludeIncludeOption.Include;
                case ResourceType.Image:
                    return this.Image == ExcludeIncludeOption.Include;
                case ResourceType.StyleSheet:
                    return this.StyleSheet == ExcludeIncludeOption.Include;
                case ResourceType.Object:
                    return this.Object == ExcludeIncludeOption.Include;
                case ResourceType.XmlHttpRequest:
                    return this.XmlHttpRequest == ExcludeIncludeOption.Include;
                case ResourceType.SubDocument:
                    return this.SubDocument == ExcludeIncludeOption.Include;
                case ResourceType.Ping:
                    return this.Ping == ExcludeIncludeOption.Include;
                case ResourceType.Websocket:
                    return this.Websocket == ExcludeIncludeOption.Include;
                case ResourceType.WebRTC:
                    return this.WebRTC == ExcludeIncludeOption.Include;
                case ResourceType.Font:
                    return this.Font == ExcludeIncludeOption.Include;
                case ResourceType.Media:
                    return this.Media == ExcludeIncludeOption.Include;
                case ResourceType.Other:
                    return this.Other == ExcludeIncludeOption.Include;
                default:
                    return false;
            }
        }
    }
}
