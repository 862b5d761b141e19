/*
 * Kinds of requested resource; None is 0, the default value.
 */
namespace GarmeVan.Adblock.Rules
{
	public enum ResourceType
	{
		None,
		Script,
		Image,
		StyleSheet,
		Object,
		XmlHttpRequest,
		Document,
		SubDocument,
		Ping,
		Websocket,
		WebRTC,
		Font,
		Media,
		Other
	}
}
