using System.Windows.Forms;
using JsonRPC;

namespace GarmeVan.SystemPatcher.Commands
{
	/// <summary>
	/// Provides commands for user interface stuff.
	/// </summary>
	/// <summary xml:lang="de">
	/// Stellt Befehle für GUI Dinge bereit.
	/// </summary>
	public static class DisplayUI
	{
		/// <summary>
		/// Displays the user interface.
		/// </summary>
		/// <param name="messageClient">The message client that will communicate with the Windows service.</param>
		/// <returns>CommandReturnCode.Success on success, all other values indicate an error.</returns>
		public static CommandReturnCode Display(MessageClient messageClient)
		{
			return new DisplayUiCommand(messageClient).Execute(new DisplayUiOptions());
		}
	}
}
