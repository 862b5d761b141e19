/*
 * Reads the emergency mode from the process command line.
 */
using GarmeVan.Common.Contracts;

namespace GarmeVan.Runtime;

public static class EmergencyModeHelper
{
	public static bool IsEmergencyMode => EmergencyMode is not EmergencyMode.None;

	/// <summary>
	/// A missing "/emergency=" argument gives None; the text after it is parsed ignoring case, and
	/// unparsable text gives Unknown.
	/// </summary>
	public static EmergencyMode EmergencyMode
		=> Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith("/emergency="))?[11..] is not { } modeString
		? EmergencyMode.None
		: Enum.TryParse(modeString, true, out EmergencyMode mode) ? mode : EmergencyMode.Unknown;
}
