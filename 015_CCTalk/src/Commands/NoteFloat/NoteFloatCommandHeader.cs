/*
 * Byte-backed enum of command header codes for note float requests, so that casting a member gives
 * its header byte.
 */
namespace CCTalk.Commands.NoteFloat {
	public enum NoteFloatCommandHeader : byte {
		PumpRNG = 22,
		RequestCipher = 23,
		GetPayoutDenominationChannel = 24,
		EnablePayoutDevice = 27, 
		DispenseNotes = 28, 
		RequestNV11Status = 29,
		EmptyToCashbox = 31,
		SetPayoutDenominationChannel = 32, 
		RequestCurrentNoteFloatCount = 36,
		DisablePayoutDevice = 91,
	}
}
