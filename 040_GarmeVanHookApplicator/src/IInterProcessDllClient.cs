using JsonRPC;

namespace GarmeVan.HookApplicator
{
	[global::JsonRPC.RPC(null, global::JsonRPC.CacheType.None, false, false)]
	internal interface IInterProcessDllClient
	{
		[global::JsonRPC.RPC(null, global::JsonRPC.CacheType.None, false, false)]
		event global::VoidCallback ConfigurationChanged;
	}
}
