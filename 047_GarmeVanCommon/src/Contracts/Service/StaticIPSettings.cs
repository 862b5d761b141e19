/*
 * Holds string arrays of IP addresses, subnet masks, gateways and DNS servers for a static network
 * setup. No field has an initial value, so each array stays null until it is set.
 */
namespace GarmeVan.Common.Contracts.Service
{
	public class StaticIPSettings
	{
		private string[] mIpAddresses;
		private string[] mSubnetMasks;
		private string[] mGateways;
		private string[] mDnsServers;

		public string[] IpAddresses
		{
			get
			{
				return mIpAddresses;
			}
			set
			{
				mIpAddresses = value;
			}
		}

		public string[] SubnetMasks
		{
			get
			{
				return mSubnetMasks;
			}
			set
			{
				mSubnetMasks = value;
			}
		}

		public string[] Gateways
		{
			get
			{
				return mGateways;
			}
			set
			{
				mGateways = value;
			}
		}

		/// <summary>
		/// The property name differs from its backing field mDnsServers.
		/// </summary>
		public string[] DomainNameSystems
		{
			get
			{
				return mDnsServers;
			}
			set
			{
				mDnsServers = value;
			}
		}
	}
}
