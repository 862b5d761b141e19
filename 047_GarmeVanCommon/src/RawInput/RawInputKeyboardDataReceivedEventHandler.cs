/*
 * Callback signature receiving one InputKeyboardData record per call.
 */
namespace GarmeVan.Common.RawInput
{
	public delegate void RawInputKeyboardDataReceivedEventHandler(InputKeyboardData keyboardData);
}
