/*
 * Defines the remote-callable contract for a named screen area that sits in a tree through Parent,
 * Children and Root, carries bounds, size, dock type, priority and aliases, and raises AreaChanged
 * with itself as argument.
 */
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.UI;

using JsonRPC;

using System;

namespace GarmeVan.Modules.Contracts.Areas
{
	/// <summary>
	/// Handlers get the changed area itself, so one handler can serve several areas.
	/// </summary>
	public delegate void AreaChangedEventHandler(IArea handle);

	[RPC("garmeVan.area")]
	public interface IArea : IRPCLifeTimeAwareInstance, IDisposable
	{
		[RPC]
		GarmeVan.Configuration.Rectangle Bounds { get; }

		[RPC]
		IArea[] Children { get; }

		[RPC(CacheType = CacheType.Static)]
		string Name { get; }

		[RPC]
		IArea Parent { get; set; }

		[RPC]
		int Priority { get; set; }

		[RPC]
		RawArea RawArea { get; set; }

		[RPC]
		IArea Root { get; }

		[RPC]
		Unit1D Size { get; set; }

		[RPC]
		AreaDockType DockType { get; set; }

		[RPC]
		string[] Aliases { get; }


		/// <summary>
		/// Fires when either <see cref="Bounds" />, <see cref="Size" />,
		/// <see cref="DockType"/> or <see cref="Children" /> changed.
		/// </summary>
		[RPC]
		event AreaChangedEventHandler AreaChanged;
		
		[RPC]
		void CreateAlias(string alias);

		[RPC]
		void RemoveAlias(string alias);
	}
}
