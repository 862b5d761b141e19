/*
 * Defines client features in two forms. ClientProductFeature gives each feature a bit index. The
 * [Flags] enum ClientProductFeatures turns each index into a single bit and ORs those bits into
 * named product bundles, ending with All.
 */
using System;
using System.Runtime.CompilerServices;
using Dralevio.Common.CollectionsAndLinq;

namespace Dralevio.Longinus.Common
{
	[Flags]
	public enum ClientProductFeatures : ulong
	{
		None = 0,
		/// <summary>
		/// All 63 low bits are set, so any flag test against a single feature succeeds. For
		/// example, (Unknown &amp; Browser) == Browser.
		/// </summary>
		Unknown = 0x7FFFFFFFFFFFFFFF,

		/// <summary>
		/// Each shift is evaluated as int and then converted to the ulong underlying type, so no
		/// single feature reaches the upper 32 bits. For example, Browser, at index 8, becomes
		/// 0x100.
		/// </summary>
		RemoteManagement	= 1 << (int)ClientProductFeature.RemoteManagement,
		AppMonitoring		= 1 << (int)ClientProductFeature.AppMonitoring,
		InputMonitoring		= 1 << (int)ClientProductFeature.InputMonitoring,
		DesktopMonitoring	= 1 << (int)ClientProductFeature.DesktopMonitoring,
		UserRestriction		= 1 << (int)ClientProductFeature.UserRestriction,
		ShellReplacement	= 1 << (int)ClientProductFeature.ShellReplacement,
		SystemMaintenance	= 1 << (int)ClientProductFeature.SystemMaintenance,
		PrinterManagement	= 1 << (int)ClientProductFeature.PrinterManagement,
		Browser				= 1 << (int)ClientProductFeature.Browser,
		EMailClient			= 1 << (int)ClientProductFeature.EMailClient,
		SiteCaster			= 1 << (int)ClientProductFeature.SiteCaster,
		PaymentOperations	= 1 << (int)ClientProductFeature.PaymentOperations,
		TouchScreenKeyboard	= 1 << (int)ClientProductFeature.TouchScreenKeyboard,
		InternetContentFilter = 1 << (int)ClientProductFeature.InternetContentFilter,
		VideoMail			= 1 << (int)ClientProductFeature.VideoMail,
		Telephony			= 1 << (int)ClientProductFeature.Telephony,
		Tablet				= 1 << (int)ClientProductFeature.Tablet,
		PermanentlyConnected= 1 << (int)ClientProductFeature.PermanentlyConnected,

		UserMonitoring		= UserRestriction | DesktopMonitoring | InputMonitoring | AppMonitoring,
		SystemMonitoring	= PrinterManagement | SystemMaintenance,
		/// <summary>
		/// UserMonitoring is bits 1 to 4, SystemMonitoring is bits 6 and 7, and RemoteManagement is
		/// bit 0. Together they give 0xDF; bit 5 (ShellReplacement) is left out.
		/// </summary>
		ThinClient			= SystemMonitoring | UserMonitoring | RemoteManagement,

		SiteCasterClient	= ThinClient | SiteCaster,
		RichClientStandard	= ThinClient | ShellReplacement | Browser | EMailClient | SiteCaster,
		RichClientExtended	= RichClientStandard | PaymentOperations | TouchScreenKeyboard | InternetContentFilter,
		RichClientUltimate	= RichClientExtended | VideoMail | Telephony,

		/// <summary>
		/// Has the same value as RichClientStandard. Converting that value to a string may return
		/// either name.
		/// </summary>
		RemoteClientStandardMask = ThinClient | ShellReplacement | Browser | EMailClient | SiteCaster, 

		TabletClientStandard = RichClientStandard | Tablet,

		/// <summary>
		/// These four flags use indices 16 to 19. They are not part of any bundle except All.
		/// </summary>
		Kiosk_Module_1		= 1 << (int)ClientProductFeature.Kiosk_Module_1,
		Kiosk_Module_2		= 1 << (int)ClientProductFeature.Kiosk_Module_2,
		GalleryApp			= 1 << (int)ClientProductFeature.GalleryApp,
		AllowRemoteCallsByAdministrator = 1 << (int)ClientProductFeature.AllowRemoteCallsByAdministrator,

		/// <summary>
		/// Index 20 has no feature, so its bit stays clear. The result is bits 0 to 19 plus 21 and
		/// 22, which is 0x6FFFFF.
		/// </summary>
		All = RichClientUltimate | Tablet | PermanentlyConnected | Kiosk_Module_1 | Kiosk_Module_2 | GalleryApp | AllowRemoteCallsByAdministrator
	}
	
	public enum ClientProductFeature : byte
	{
		RemoteManagement = 0, 
		AppMonitoring = 1, 
		InputMonitoring = 2, 
		DesktopMonitoring = 3,
		UserRestriction = 4,
		ShellReplacement = 5,
		SystemMaintenance = 6,
		PrinterManagement = 7,
		Browser = 8,
		EMailClient = 9,
		SiteCaster = 10,
		PaymentOperations = 11,
		TouchScreenKeyboard = 12,
		InternetContentFilter = 13,
		VideoMail = 14,
		Telephony = 15,
		Kiosk_Module_1 = 16,
		Kiosk_Module_2 = 17,
		GalleryApp = 18,
		AllowRemoteCallsByAdministrator = 19,
		/// <summary>
		/// Index 20 is skipped here. The next index in use after AllowRemoteCallsByAdministrator is
		/// 21.
		/// </summary>
		Tablet = 21,		// Bit enum entry must not exceed 31 
		PermanentlyConnected = 22 	// Bit enum entry must not exceed 31 
	}
}
