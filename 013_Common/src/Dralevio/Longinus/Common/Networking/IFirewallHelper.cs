using System;

namespace Dralevio.Longinus.Common.Networking
{
	public interface IFirewallHelper
	{
		bool ExceptionsNotAllowed { get; }

		bool FirewallEnabled { get; }

		void AddException(string as_ApplicationName, string as_ProcessImageFileName);

		bool HasException(string as_ApplicationName);

		void RemoveException(string as_ApplicationName);
	}

	public interface IFirewallHelper2 : IFirewallHelper
	{
		void AddException(string as_ApplicationName, string as_ProcessImageFileName, ExceptionProfiles ae_Profiles);
	}

	// Values are those of the firewall's profile types (NET_FW_PROFILE_TYPE2_), which k_FirewallHelperEx casts them to.
	[Flags]
	public enum ExceptionProfiles
	{
		Domain = 1,
		Private = 2,
		Public = 4,
		All = 0x7FFFFFFF
	}
}
