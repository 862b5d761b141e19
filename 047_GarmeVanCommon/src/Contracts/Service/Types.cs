using System;

namespace GarmeVan.Common.Contracts.Service
{
	[Flags]
	public enum PowerSettingsErrorStates
	{
		None = 0,
		RequirePasswordOnWakeup = 1 << 0,
		WakeTimer = 1 << 1,
		SystemUnattendedSleepTimeout = 1 << 2,
	}

	public enum RegistryKeyValueType
	{
		REG_DWORD,
		REG_SZ,
		REG_BINARY
	}

	public enum ShellType
	{
		WindowsExplorerShell,
		GarmeVanShell
	}

	public enum SuccessReturnCodes
	{
		/// <summary>
		/// The method completed without error, and, in general, there is no need to reboot the computer. However, when a computer's firewall configuration is changed,
		/// a reboot is always recommended.
		/// </summary>
		SuccessfulCompletionNoRebootRequired = 0,
		SuccessfulCompletionRebootRequired = 1,
		True = 0,
		False = 2,
	}

	public enum SystemSecuritySettingsType
	{
		Protected,
		Customized,
		Unprotected,
		DeviceSettings,
		Default
	}

	public enum WiFiConnectionMethod
	{
		Default,
		WpsPin,
		WpsPushButton
	};

	public enum WiFiReconnectionKind
	{
		Automatic,
		Manual
	}
}
