/*
 * Callback signature receiving one InputMouseData record per call.
 */
namespace GarmeVan.Common.RawInput
{
	public delegate void RawInputMouseDataReceivedEventHandler(InputMouseData mouseData);
}
