using GarmeVan.Configuration;

using JsonRPC;


namespace GarmeVan.Modules.Contracts.Areas
{
	public delegate void ScreenBoundsChangedEventHandler();

	[RPC("garmeVan.workArea")]
	public interface IWorkArea : IArea
	{
		/// <summary>
		/// Fires when the work area was changed.
		/// </summary>
		[RPC]
		event WorkAreaChangedEventHandler WorkAreaChanged;
	}
}
