/*
 * Enumerates kinds of web resources. Unknown is listed first, so it is the default value, 0.
 */
namespace GarmeVan.Modules.Contracts.WebFilter;

public enum ResourceType
{
    Unknown,
    Document,
    Stylesheet,
    Image,
    Media,
    Font,
    Script,
    TextTrack,
    XHR,
    Fetch,
    EventSource,
    WebSocket,
    Manifest,
    Other
}
