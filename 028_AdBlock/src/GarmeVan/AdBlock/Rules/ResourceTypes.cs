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
            if (this.Script != ExcludeIncludeOption.Empty || this.Image != ExcludeIncludeOption.Empty || this.StyleSheet != ExcludeIncludeOption.Empty || this.Object != ExcludeIncludeOption.Empty || this.XmlHttpRequest != ExcludeIncludeOption.Empty || this.SubDocument != ExcludeIncludeOption.Empty || this.Ping != ExcludeIncludeOption.Empty || this.Websocket != ExcludeIncludeOption.Empty || this.WebRTC != ExcludeIncludeOption.Empty || this.Font != ExcludeIncludeOption.Empty || this.Media != ExcludeIncludeOption.Empty)
            {
                return true;
            }
            return this.Other != ExcludeIncludeOption.Empty;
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
