/*
 * Describes one key combination: a scan code, a virtual key, and a usage setting for each of four
 * modifiers.
 */
namespace GarmeVan.Configuration;

public class KeyboardDriverKeyBlockingCombination
{
	public ModifierUsageType Alt { get; set; }

	public ModifierUsageType Ctrl { get; set; }

	public ScanCode ScanCode { get; set; }

	public ModifierUsageType Shift { get; set; }

	public VirtualKey VirtualKeyCode { get; set; }

	public ModifierUsageType Win { get; set; }
}
