/*
 * Byte-backed enum of command header codes for smart hopper requests. The members are not listed
 * in numeric order.
 */
namespace CCTalk.Commands.SmartHopper {
	public enum SmartHopperCommandHeader : byte {
		GetNoteRoute = 38,
		PayoutAmount = 39,
		GetNoteAmount = 42,
		PayByDenomination = 44,
		AddNoteAmount = 43,
		GetDeviceSetup = 46,
		RequestStatus = 47,
		Empty = 51,
	}
}
