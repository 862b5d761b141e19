/*
 * Declares the remote-callable registry of areas: lookup by name or monitor index, creation from a
 * name and type or a full config, and deletion. It raises events when the work area changes and
 * when areas are created or deleted, and exposes fixed well-known areas such as the primary
 * monitor, work area and taskbar.
 */
using GarmeVan.Configuration;

using JsonRPC;


using Rectangle = GarmeVan.Configuration.Rectangle;

namespace GarmeVan.Modules.Contracts.Areas
{
	public delegate void WorkAreaChangedEventHandler();

	public delegate void AreaCreatedEventhandler(IArea area, string name);
	public delegate void AreaDeletedEventhandler(IArea area, string name);

	/// <summary>
	/// The four enums are exported to the JavaScript proxy so script callers can pass values like
	/// AreaType and UnitMode.
	/// </summary>
	[RPC("garmeVan.areas")]
	[RPCIncludeEnumInJavaScriptProxy(typeof(AreaType))]
	[RPCIncludeEnumInJavaScriptProxy(typeof(AreaDockType))]
	[RPCIncludeEnumInJavaScriptProxy(typeof(UnitMode))]
	[RPCIncludeEnumInJavaScriptProxy(typeof(MonitorReference))]
	public interface IAreas
	{
		[RPC]
		IArea[] AllAreas { get; }



		[RPC]
		IArea Get(string name);

		[RPC]
		IArea CreateArea(string name, AreaType areaType = default);

		[RPC]
		IArea CreateAreaWithConfig(AreaConfig config);

		[RPC]
		void DeleteArea(string name);

		/// <summary>
		/// This overload has no RPC attribute, so remote callers can delete only by name.
		/// </summary>
		void DeleteArea(IArea handle);
		

		/// <summary>
		/// Fires when the work area was changed.
		/// </summary>
		[RPC]
		event WorkAreaChangedEventHandler WorkAreaChanged;

		[RPC]
		event AreaCreatedEventhandler AreaCreated;

		[RPC]
		event AreaDeletedEventhandler AreaDeleted;
	
	
		[RPC(CacheType = CacheType.Instance)]
		IArea PrimaryMonitor { get; }

		[RPC(CacheType = CacheType.Instance)]
		IArea Main { get; }

		[RPC(CacheType = CacheType.Instance)]
		IArea All { get; }

		[RPC(CacheType = CacheType.Instance)]
		IArea WorkArea { get; }

		[RPC(CacheType = CacheType.Instance)]
		IArea Taskbar { get; }

		[RPC(CacheType = CacheType.Instance)]
		IArea VirtualKeyboard { get; }

		[RPC(CacheType = CacheType.Instance)]
		IArea WorkAreaReducer { get; }


		[RPC]
		IArea GetMonitorArea(int monitorIndex);

		[RPC]
		Rectangle GetInteractableBounds(int? x = null, int? y = null);
	}
}
