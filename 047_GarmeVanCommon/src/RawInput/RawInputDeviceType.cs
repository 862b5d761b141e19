namespace GarmeVan.Common.RawInput
{
	public enum RawInputDeviceType
	{
		//
		// Summary:
		//     Identifier for standard Human Interface Device (HID), adheres to the HID Usage
		//     Tables specification, may be unavailable during early OS BIOS modes (standard
		//     mouse is a HID that is defined in the Human Interface Device (HID) Usage Tables
		//     as a generic desktop control).
		Mouse = 0,
		//
		// Summary:
		//     Identifier for standard Human Interface Device (HID), adheres to the HID Usage
		//     Tables specification, may be unavailable during early OS BIOS modes (standard
		//     joystick is a HID that is defined in the Human Interface Device (HID) Usage Tables
		//     as a generic desktop control).
		Joystick = 1,
		//
		// Summary:
		//     Identifier for standard Human Interface Device (HID), adheres to the HID Usage
		//     Tables specification, may be unavailable during early OS BIOS modes (standard
		//     gamepad is a HID that is defined in the Human Interface Device (HID) Usage Tables
		//     as a game control).
		GamePad = 2,
		//
		// Summary:
		//     Identifier for hardware that connects to a computer system. Represents an earlier
		//     but still available method of device programming that connects to hardware components.
		Keyboard = 3,
		//
		// Summary:
		//     Identifier for standard Human Interface Device (HID), adheres to the HID Usage
		//     Tables specification, may be unavailable during early OS BIOS modes (standard
		//     pen is a HID that is defined in the Human Interface Device (HID) Usage Tables
		//     as a digitizer control).
		Pen = 4,
		//
		// Summary:
		//     Identifier for standard Human Interface Device (HID), adheres to the HID Usage
		//     Tables specification, may be unavailable during early OS BIOS modes (standard
		//     touchscreen is a HID that is defined in the Human Interface Device (HID) Usage
		//     Tables as a digitizer control).
		TouchScreen = 5,
		//
		// Summary:
		//     Identifier for standard Human Interface Device (HID), adheres to the HID Usage
		//     Tables specification, may be unavailable during early OS BIOS modes (standard
		//     touchpad is a HID that is defined in the Human Interface Device (HID) Usage Tables
		//     as a digitizer control).
		TouchPad = 6
	}
}
