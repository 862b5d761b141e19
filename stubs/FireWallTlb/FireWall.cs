// Stand-in for the Windows firewall type library (FireWallTlb interop, not served): only the interfaces, members and
// enum members that 013 k_FirewallHelper/k_FirewallHelperEx and 044 k_FireWallWmiExtension call. The objects behind
// them are the firewall's COM classes (ProgIDs HNetCfg.FwMgr, HNetCfg.FwPolicy2, HNetCfg.FWRule,
// HNetCfg.FwAuthorizedApplication), which only a Windows host provides.
using System.Collections;

namespace FireWallTlb
{
	public enum NET_FW_IP_PROTOCOL_
	{
		NET_FW_IP_PROTOCOL_TCP = 6,
		NET_FW_IP_PROTOCOL_UDP = 17
	}

	public enum NET_FW_PROFILE_TYPE2_
	{
		NET_FW_PROFILE2_ALL = 0x7FFFFFFF
	}

	public enum NET_FW_RULE_DIRECTION_
	{
		NET_FW_RULE_DIR_IN = 1
	}

	public enum NET_FW_ACTION_
	{
		NET_FW_ACTION_ALLOW = 1
	}

	public enum NET_FW_IP_VERSION_
	{
		NET_FW_IP_VERSION_ANY = 2
	}

	public enum NET_FW_SCOPE_
	{
		NET_FW_SCOPE_ALL = 0
	}

	public interface INetFwMgr
	{
		INetFwPolicy LocalPolicy { get; }
	}

	public interface INetFwPolicy
	{
		INetFwProfile CurrentProfile { get; }
	}

	public interface INetFwProfile
	{
		bool FirewallEnabled { get; set; }
		bool ExceptionsNotAllowed { get; set; }
		INetFwAuthorizedApplications AuthorizedApplications { get; }
	}

	public interface INetFwAuthorizedApplications : IEnumerable
	{
		void Add(INetFwAuthorizedApplication app);
		void Remove(string imageFileName);
	}

	public interface INetFwAuthorizedApplication
	{
		string Name { get; set; }
		string ProcessImageFileName { get; set; }
		bool Enabled { get; set; }
		NET_FW_SCOPE_ Scope { get; set; }
		NET_FW_IP_VERSION_ IpVersion { get; set; }
	}

	public interface INetFwPolicy2
	{
		INetFwRules Rules { get; }
	}

	public interface INetFwRules : IEnumerable
	{
		void Add(INetFwRule rule);
		void Remove(string name);
		INetFwRule Item(string name);
	}

	public interface INetFwRule
	{
		string Name { get; set; }
		string Description { get; set; }
		string Grouping { get; set; }
		NET_FW_RULE_DIRECTION_ Direction { get; set; }
		NET_FW_ACTION_ Action { get; set; }
		string ApplicationName { get; set; }
		int Protocol { get; set; }
		int Profiles { get; set; }
		bool Enabled { get; set; }
		bool EdgeTraversal { get; set; }
	}

	public interface INetFwRule2 : INetFwRule
	{
		int EdgeTraversalOptions { get; set; }
	}
}
