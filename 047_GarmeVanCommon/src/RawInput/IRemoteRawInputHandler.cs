/*
 * Pairs the MouseDataReceived and KeyboardDataReceived events with FireMouseDataReceived and
 * FireKeyboardDataReceived calls, and both Fire calls are marked Async in their RPC attributes.
 */
using JsonRPC;

namespace GarmeVan.Common.RawInput
{
	[RPC("garmeVan.remoteRawInputHandler")]
	public interface IRemoteRawInputHandler
	{
		[RPC]
		event RawInputMouseDataReceivedEventHandler MouseDataReceived;

		[RPC]
		event RawInputKeyboardDataReceivedEventHandler KeyboardDataReceived;

		[RPC(Async = true)]
		void FireMouseDataReceived(InputMouseData mouseData);

		[RPC(Async = true)]
		void FireKeyboardDataReceived(InputKeyboardData keyboardData);
	}
}
