/*
 * Unpacks the wParam and lParam of pointer window messages into coordinates, wheel delta, pointer
 * id, flag tests, message kind and button index, all built on the signed high-word and unsigned
 * low-word splitters.
 */
using System;


namespace GarmeVan.Modules.Devices.MouseHook
{
	public static class PointerEventHelper
	{
		public static int LoWord(int input)
		{
			return input & 0xFFFF;
		}

		public static int HiWord(int input)
		{
			// Arithmetic shift sign-extends, so 0xFFFF0000 yields -1.
			return input >> 16;
		}

		public static int LoWord(IntPtr input)
		{
			// The value is cast to int, keeping its low 32 bits for the word split.
			return LoWord((int)input.ToInt64());
		}

		public static int HiWord(IntPtr input)
		{
			return HiWord((int)input.ToInt64());
		}

		public static int GetX(IntPtr lparam)
		{
			// The short cast makes X signed: a low word of 0xFFFE gives -2.
			return (short)PointerEventHelper.LoWord(lparam);
		}

		public static int GetY(IntPtr lparam)
		{
			return PointerEventHelper.HiWord(lparam);
		}

		public static int GetWheelDelta(IntPtr wparam)
		{
			return PointerEventHelper.HiWord(wparam);
		}

		public static int GetPointerId(IntPtr wparam)
		{
			return PointerEventHelper.LoWord(wparam);
		}

		public static bool IsPointerFlagSet(IntPtr wparam, PointerMessageFlags flag)
		{
			// True only when every bit of the flag is set.
			return (PointerEventHelper.HiWord(wparam) & (int)flag) == (int)flag;
		}

		public static MouseInputType GetMouseInputType(NativeWin32.NativeMethods.PointerWindowMessage message)
		{
			if (message == NativeWin32.NativeMethods.PointerWindowMessage.WM_POINTERDOWN ||
				message == NativeWin32.NativeMethods.PointerWindowMessage.WM_POINTERUP)
			{
				return MouseInputType.Button;
			}
			if (message == NativeWin32.NativeMethods.PointerWindowMessage.WM_POINTERHWHEEL)
			{
				return MouseInputType.HorizontalWheel;
			}
			if (message == NativeWin32.NativeMethods.PointerWindowMessage.WM_POINTERWHEEL)
			{
				return MouseInputType.VerticalWheel;
			}

			// Any other message counts as movement.
			return MouseInputType.Move;
		}

		public static int GetButtonIndex(IntPtr wParam)
		{
			// The first set flag wins, checked from button one to five.
			if (IsPointerFlagSet(wParam, PointerMessageFlags.FIRSTBUTTON))
			{
				return 0;
			}
			if (IsPointerFlagSet(wParam, PointerMessageFlags.SECONDBUTTON))
			{
				return 1;
			}
			if (IsPointerFlagSet(wParam, PointerMessageFlags.THIRDBUTTON))
			{
				return 2;
			}
			if (IsPointerFlagSet(wParam, PointerMessageFlags.FOURTHBUTTON))
			{
				return 3;
			}
			if (IsPointerFlagSet(wParam, PointerMessageFlags.FIFTHBUTTON))
			{
				return 4;
			}
			return -1;
		}
	}
}
