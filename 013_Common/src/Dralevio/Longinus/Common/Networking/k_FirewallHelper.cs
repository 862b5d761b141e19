/*
 * Manages application exceptions in the Windows firewall through COM objects created by ProgID,
 * caching the current firewall profile after first use. Create returns the derived rule-based
 * helper when the OS major version is 6 or higher and this profile-based helper otherwise.
 * Exceptions are identified by the application name with "-Application" appended.
 */
using FireWallTlb;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Dralevio.Longinus.Common.Networking
{
	public class k_FirewallHelper : IFirewallHelper
	{
		public static readonly   string   ApplicationExceptionName;
		public static readonly   string   ApplicationImageFileName;
		private                  INetFwProfile mk_FirewallProfile;

		/// <summary>
		/// Uses the entry assembly's location, or the executing assembly's when GetEntryAssembly
		/// returns null; the exception name is that file name without its extension.
		/// </summary>
		static k_FirewallHelper()
		{
			Assembly assembly = Assembly.GetEntryAssembly();
			if(assembly == null)
			{
				assembly = Assembly.GetExecutingAssembly();
			}
			k_FirewallHelper.ApplicationImageFileName = assembly.Location;
			k_FirewallHelper.ApplicationExceptionName = Path.GetFileNameWithoutExtension(k_FirewallHelper.ApplicationImageFileName);
		}

		public k_FirewallHelper()
		{
		}

		public static IFirewallHelper Create()
		{
			if(Environment.OSVersion.Version.Major >= 6)
			{
				return new k_FirewallHelperEx();
			}
			return new k_FirewallHelper();
		}

		public bool ExceptionsNotAllowed
		{
			get
			{
				return this.GetCurrentFirewallProfile().ExceptionsNotAllowed;
			}
		}

		public bool FirewallEnabled
		{
			get
			{
				return this.GetCurrentFirewallProfile().FirewallEnabled;
			}
		}

		/// <summary>
		/// Adds an enabled entry for any IP version and all scopes, with the "-Application" suffix
		/// on the name that HasException and RemoveException look for.
		/// </summary>
		public void AddException(string as_ApplicationName, string as_ProcessImageFileName)
		{
			INetFwAuthorizedApplication netFwAuthorizedApplication = (INetFwAuthorizedApplication)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication"));
			netFwAuthorizedApplication.Enabled = true;
			netFwAuthorizedApplication.IpVersion = NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;
			netFwAuthorizedApplication.Name = as_ApplicationName + "-Application";
			netFwAuthorizedApplication.ProcessImageFileName = as_ProcessImageFileName;
			netFwAuthorizedApplication.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
			INetFwAuthorizedApplications authorizedApplications = this.GetCurrentFirewallProfile().AuthorizedApplications;
			authorizedApplications.Add(netFwAuthorizedApplication);
		}

		/// <summary>
		/// Any exception thrown during the lookup is reported as false and not rethrown.
		/// </summary>
		public bool HasException(string as_ApplicationName)
		{
			try
			{
				string name = as_ApplicationName + "-Application";
				foreach(INetFwAuthorizedApplication netFwAuthorizedApplication in this.GetCurrentFirewallProfile().AuthorizedApplications)
				{
					if(netFwAuthorizedApplication.Name == name)
					{
						return true;
					}
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Matching image paths are collected first and removed afterwards, so the collection is
		/// not changed while it is being enumerated; removal is by image path.
		/// </summary>
		public void RemoveException(string as_ApplicationName)
		{
			List<string> list = new List<string>();
			string name = as_ApplicationName + "-Application";
			INetFwAuthorizedApplications authorizedApplications = this.GetCurrentFirewallProfile().AuthorizedApplications;
			foreach(INetFwAuthorizedApplication netFwAuthorizedApplication in authorizedApplications)
			{
				if(netFwAuthorizedApplication.Name == name)
				{
					list.Add(netFwAuthorizedApplication.ProcessImageFileName);
				}
			}
			foreach(string current in list)
			{
				authorizedApplications.Remove(current);
			}
		}

		/// <summary>
		/// Created once per instance and then reused, so a later change of the active profile is
		/// not seen by this instance.
		/// </summary>
		private INetFwProfile GetCurrentFirewallProfile()
		{
			if(this.mk_FirewallProfile == null)
			{
				this.mk_FirewallProfile = ((INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"))).LocalPolicy.CurrentProfile;
			}
			return this.mk_FirewallProfile;
		}
	}
}
