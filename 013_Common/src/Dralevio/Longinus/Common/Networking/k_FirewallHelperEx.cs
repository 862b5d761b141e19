/*
 * Manages firewall exceptions as rules through the policy object, with two inbound allow rules per
 * application, one for TCP and one for UDP, grouped under "Longinus Firewall". The add, check and
 * remove paths each rebuild the rule name from the application name, "-Application ", the protocol
 * tag and "-Inbound", so the format must stay the same in all three places. The public methods
 * hide the base ones with new, and because the class lists IFirewallHelper again, calls through
 * that interface reach these versions, while calls through a k_FirewallHelper reference reach the
 * profile-based ones.
 */
using FireWallTlb;
using System;

namespace Dralevio.Longinus.Common.Networking
{
	public class k_FirewallHelperEx : k_FirewallHelper, IFirewallHelper2, IFirewallHelper
	{
		private INetFwPolicy2 mk_Policy2;

		public k_FirewallHelperEx()
		{
		}

		/// <summary>
		/// Created on first use and cached for the life of the instance.
		/// </summary>
		private INetFwPolicy2 GetPolicy()
		{
			if(this.mk_Policy2 == null)
			{
				this.mk_Policy2 = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
			}
			return this.mk_Policy2;
		}

		/// <summary>
		/// Example: "App" with TCP yields the rule name "App-Application [TCP]-Inbound". The
		/// protocol and the profile flags are stored as their integer values.
		/// </summary>
		private void AddApplicationExceptionInternal(string as_ApplicationName, string as_ProcessImageFileName, bool ab_IsEnabled, NET_FW_IP_PROTOCOL_ ae_Protocol, NET_FW_PROFILE_TYPE2_ ae_Profiles)
		{
			INetFwRule netFwRule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
			string ls_ProtocolTag;
			switch(ae_Protocol)
			{
			case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP:
				ls_ProtocolTag = "[UDP]";
				break;
			case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP:
				ls_ProtocolTag = "[TCP]";
				break;
			default:
				ls_ProtocolTag = "";
				break;
			}
			netFwRule.Name = as_ApplicationName + "-Application " + ls_ProtocolTag + "-Inbound";
			netFwRule.Description = "Incoming traffic for the \"" + as_ApplicationName + "\" (" + ls_ProtocolTag + ") application";
			netFwRule.Grouping = "Longinus Firewall";
			netFwRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
			netFwRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
			netFwRule.ApplicationName = as_ProcessImageFileName;
			netFwRule.Protocol = (int)ae_Protocol;
			netFwRule.Profiles = (int)ae_Profiles;
			netFwRule.Enabled = true;
			// Rule objects that support INetFwRule2 get edge traversal set through its options
			// property; the others get the boolean flag.
			if(netFwRule is INetFwRule2)
			{
				((INetFwRule2)netFwRule).EdgeTraversalOptions = 2;
			}
			else
			{
				netFwRule.EdgeTraversal = true;
			}
			this.GetPolicy().Rules.Add(netFwRule);
		}

		private void RemoveApplicationExceptionInternal(string as_ApplicationName, NET_FW_IP_PROTOCOL_ ae_Protocol)
		{
			string ls_ProtocolTag;
			switch(ae_Protocol)
			{
			case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP:
				ls_ProtocolTag = "[UDP]";
				break;
			case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP:
				ls_ProtocolTag = "[TCP]";
				break;
			default:
				ls_ProtocolTag = "";
				break;
			}
			string name = as_ApplicationName + "-Application " + ls_ProtocolTag + "-Inbound";
			// Removal is by the same name that AddApplicationExceptionInternal builds.
			this.GetPolicy().Rules.Remove(name);
		}

		private bool HasApplicationExceptionInternal(string as_ApplicationName, NET_FW_IP_PROTOCOL_ ae_Protocol)
		{
			string ls_ProtocolTag;
			switch(ae_Protocol)
			{
			case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP:
				ls_ProtocolTag = "[UDP]";
				break;
			case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP:
				ls_ProtocolTag = "[TCP]";
				break;
			default:
				ls_ProtocolTag = "";
				break;
			}
			string name = as_ApplicationName + "-Application " + ls_ProtocolTag + "-Inbound";
			// Any exception from this lookup is caught by HasException.
			return this.GetPolicy().Rules.Item(name) != null;
		}

		public new void AddException(string as_ApplicationName, string as_ProcessImageFileName)
		{
			this.AddApplicationExceptionInternal(as_ApplicationName, as_ProcessImageFileName, true, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_ALL);
			this.AddApplicationExceptionInternal(as_ApplicationName, as_ProcessImageFileName, true, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP, NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_ALL);
		}

		public new bool HasException(string as_ApplicationName)
		{
			try
			{
				// The non-short-circuit & runs both lookups and returns true only when both the
				// TCP and the UDP rule exist; any exception gives false.
				return this.HasApplicationExceptionInternal(as_ApplicationName, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP) & this.HasApplicationExceptionInternal(as_ApplicationName, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP);
			}
			catch
			{
			}
			return false;
		}

		public new void RemoveException(string as_ApplicationName)
		{
			this.RemoveApplicationExceptionInternal(as_ApplicationName, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);
			this.RemoveApplicationExceptionInternal(as_ApplicationName, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP);
		}

		/// <summary>
		/// The cast keeps the numeric value, so each ExceptionProfiles value is used directly as
		/// the profile flags with that number; both protocol rules get the same profiles.
		/// </summary>
		public void AddException(string as_ApplicationName, string as_ProcessImageFileName, ExceptionProfiles ae_Profiles)
		{
			this.AddApplicationExceptionInternal(as_ApplicationName, as_ProcessImageFileName, true, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, (NET_FW_PROFILE_TYPE2_)ae_Profiles);
			this.AddApplicationExceptionInternal(as_ApplicationName, as_ProcessImageFileName, true, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP, (NET_FW_PROFILE_TYPE2_)ae_Profiles);
		}
	}
}
