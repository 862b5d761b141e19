using JsonRPC;
using System.Diagnostics.CodeAnalysis;

namespace GarmeVan.Modules.Contracts.BasicAuthenticationAutomations
{
	[SuppressMessage("Usage", "S101", Justification = "Contracts have to follow our api naming rules")]
	[RPC("garmeVan.basicAuthenticationAutomations")]
	public interface IBasicAuthenticationAutomations
	{
		/// <summary>
		/// Lists all automations
		/// </summary>
		[RPC]
		Automation[] All { get; }

		/// <summary>
		/// Add an automation for autologon on playing url basic authentication dialog
		/// </summary>
		/// <param name="automation">automation for autologon on playing url basic authentication dialog</param>
		[RPC]
		void AddAutomation(Automation automation);
		/// <summary>
		/// Removes the automation that matches the given automation
		/// </summary>
		/// <param name="automation"></param>
		[RPC]
		void RemoveAutomation(Automation automation);
		/// <summary>
		/// Gets the automation for the given url
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		[RPC]
		Automation GetAutomation(string url);
	}
}
