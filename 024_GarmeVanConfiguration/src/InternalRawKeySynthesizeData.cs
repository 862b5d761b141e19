/*
 * Holds the settings for one synthesized raw key event as plain settable properties.
 */
namespace GarmeVan.Configuration;

public class InternalRawKeySynthesizeData
{
	public bool Press { get; set; }

	public bool Release { get; set; }

	public long? ScanCode { get; set; }

	public string Text { get; set; }

	public VirtualKey? VirtualKey { get; set; }
}
