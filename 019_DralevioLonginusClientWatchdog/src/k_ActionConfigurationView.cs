using System.Collections.Generic;
using System.Linq;

namespace Dralevio.Longinus.Client.Watchdog
{
	/// <summary>
	/// An action read from configuration (022's k_ActionConfiguration) seen as IActionConfiguration, so that its
	/// sub-actions and aliases are built by k_ActionBase.Initialize(IActionConfiguration, IWatchdog).
	/// </summary>
	internal sealed class k_ActionConfigurationView : IActionConfiguration
	{
		private readonly k_ActionConfiguration mk_Config;

		public k_ActionConfigurationView(k_ActionConfiguration ak_Config)
		{
			mk_Config = ak_Config;
		}

		public string ActionId => mk_Config.ActionId;

		public string ActionAlias => mk_Config.ActionAlias;

		public IDictionary<string, string> Arguments => mk_Config.Arguments;

		public IEnumerable<IActionConfiguration> SubActions => mk_Config.SubActions?.Select(ak_Sub => (IActionConfiguration)new k_ActionConfigurationView(ak_Sub));
	}
}
