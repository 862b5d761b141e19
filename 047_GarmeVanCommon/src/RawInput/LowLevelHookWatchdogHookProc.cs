using System;
using Vanara.PInvoke;

namespace GarmeVan.Common.RawInput
{
	/// <summary>
	/// Define the signature of a low level hook proc
	/// </summary>
	/// <param name="hook">the hook handle</param>
	/// <param name="nCode">The hook code, operation depends on hook type</param>
	/// <param name="wParam">parameter, value depends on hook type</param>
	/// <param name="lParam">The hook data, exact type depends on hook type</param>
	/// <returns>null to allow to go the chain to the Windows API or any value to block the input</returns>
	public delegate IntPtr? LowLevelHookWatchdogHookProc(User32.SafeHHOOK hook, int nCode, IntPtr wParam, IntPtr lParam);
}
