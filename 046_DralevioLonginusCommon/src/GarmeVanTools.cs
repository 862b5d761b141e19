/*
 * Collects constants and enums shared by tools that drive the product. These cover install paths
 * and file names, registry keys, job-system error codes, job states and results, command and
 * screenshot options, log message and system activity codes, and statistics value types. The path
 * constants hold unexpanded environment-variable placeholders, so they must be expanded before
 * they are used as real paths. Several enums skip or reuse numbers, so the numeric values, not the
 * declaration order, define each code.
 */
using System;
using System.IO;
using Dralevio.Common;
using Dralevio.Common.CollectionsAndLinq;
using Dralevio.Common.IO;

namespace Dralevio.Longinus.Common
{
	////////////////////////////////////////////////////////////////////////////////////
	//
	// Hilfsklasse fuer Tools, die GarmeVan ansteuern

	public static class GarmeVanTools 
	{
		// Product name
		public const string ApplicationName = "GarmeVan";

		// Product directory
		public const String ProductDir = "%GarmeVanPath%";
		/// <summary>
		/// The placeholder text is repeated in this literal instead of being built from ProductDir,
		/// so changing ProductDir does not update this path.
		/// </summary>
		public const String TimeStampFile = "%GarmeVanPath%\\TimeStamp.txt";
		
		public const string ProductDirVariableName = "GarmeVanPath";
		public const String DefProductDirectory = "%ProgramFiles%\\GarmeVan";

		public const string AppFileName = "GarmeVan.exe";
		/// <summary>
		/// Concatenated at compile time into the placeholder directory, a backslash and
		/// AppFileName.
		/// </summary>
		public const string AppFullFileName = ProductDir + "\\" + AppFileName;

		public const string ConfigName = "GarmeVan";
		/// <summary>
		/// Produces the config name followed by ".SetConfig".
		/// </summary>
		public const string ConfigSetMethodName = ConfigName + ".SetConfig";

		/// <summary>
		/// The config file names below are bare names and must be joined to this directory.
		/// </summary>
		public const String ConfigDirectory = ProductDir + "\\Config";
		public const String DefConfigFileName = "DefaultConfig.json";
		public const String ClientConfigFileName = "ClientConfig.json";

		// Registry subpath path@HKEY_LOCAL_MACHINE
		public const String SubKeyName = "SOFTWARE\\DRALEVIO\\GarmeVan";

		// Registry path
		public const String RegKeyName = @"HKEY_LOCAL_MACHINE\" + SubKeyName;

		/// <summary>
		/// Relative to the HKEY_LOCAL_MACHINE hive. LogRegKeyName is the same path with the hive
		/// name in front, so choose the one that matches the registry API you call.
		/// </summary>
		public const String LogSubKeyName = SubKeyName + "\\Log";
		public const String LogRegKeyName = RegKeyName + "\\Log";
	}

	////////////////////////////////////////////////////////////////////////////////////
	//
	// Job System

	namespace JobSystem
	{
		// Enumerations of known job system error codes
		public enum e_ErrorCodes
		{
			/// <summary>
			/// All codes are negative and not contiguous. Timeout lies apart from the other five.
			/// </summary>
			ParseError = -32700,
			InvalidRequest = -32600,
			MethodNotFound = -32601,
			InvalidParams = -32602,
			InternalError = -32603,
			Timeout = -31099
		}
	}

	////////////////////////////////////////////////////////////////////////////////////
	//
	// Realize File System Callers

	// Directory file types for the FileSystemEntry filter
	public enum e_DirectoryInfoDetails
	{
		/// <summary>
		/// Implicit values: Single is 0, ChildItems is 1 and Recursively is 2.
		/// </summary>
		Single,
		ChildItems,
		Recursively
	}

	////////////////////////////////////////////////////////////////////////////////////
	//
	// GarmeVan SoftwareQuery 

	// Types of software quries for different kind of applications, ...
	public enum e_SoftwareQueryType : byte
	{
		/// <summary>
		/// Numbering starts at 1, so the default value 0 has no name.
		/// </summary>
		ByComProgID = 1,
		ByFilePath = 2,
	}

	// Type of software components
	[Flags]
	public enum e_SoftwareComponentType : byte
	{
		None = 0,

		/// <summary>
		/// The base kinds are sequential numbers, not bits. Additional (3) equals Application |
		/// System and Multimedia (5) equals Application | RemoteClient, so HasFlag(Application) is
		/// also true for both of them. Compare value &amp; 7 to get the kind.
		/// </summary>
		Application = 1,
		System = 2,
		Additional = 3,
		RemoteClient = 4,
		Multimedia = 5,

		/// <summary>
		/// Bit 8 marks a library. ApplicationLibrary is 9, SystemLibrary is 10 and
		/// AdditionalLibrary is 11, and (value &amp; ProgramLibraryMask) != 0 detects any of them.
		/// </summary>
		ProgramLibraryMask = 8,
		ApplicationLibrary = ProgramLibraryMask | e_SoftwareComponentType.Application,
		SystemLibrary = ProgramLibraryMask | e_SoftwareComponentType.System,
		AdditionalLibrary = ProgramLibraryMask | e_SoftwareComponentType.Additional
	}

	////////////////////////////////////////////////////////////////////////////////////
	// Job

	// State of running job
	public enum e_JobExecutionState : byte
	{
		/// <summary>
		/// Stored as a byte, with contiguous values from 0 to 8.
		/// </summary>
		NotRunning = 0,
		Running = 1,
		Paused = 2,
		Aborted = 3,
		Completed = 4,
		Done = 5,
		Error = 6,
		Failed = 7,
		Finished = 8
	}

	// Job results
	public enum e_JobResult
	{
		Success = 0,

		IncompleteJobInfo = 1,
		CouldNotAllocFile = 2,
		CouldNotMoveFile = 3,
		NoActiveSession = 4,
		/// <summary>
		/// Values 5, 9 and 10 have no name, so casting one of them gives an unnamed value whose
		/// string form is just the number.
		/// </summary>
		FileNotFound = 6,
		IsolationCopyFailed = 7,
		OpenFileFailed = 8,
		RequestOutOfRange = 11,
		CopyFailed = 12,
		MoveFailed = 13,
		DeleteFailed = 14,
		InvalidAction = 15,
		FileExists = 16,
		CreateLocatorFailed = 17,
		ServerNotAvailable = 18,
		InvalidQuery = 19,
		InstanceCreationFailed = 20,
		InitFailed = 21,
		NoGarmeVan = 22,
		AttachGarmeVanFailed = 23,
		ScriptError = 24,
		TerminatingFailed = 25,
		ProgIDNotFound = 26,
		CLSIDNotFound = 27,
		StartProcessFailed = 28,
		GetExitCodeFailed = 29,
		ProcessFailed = 30,
		ProcessTerminated = 31,

		InvalidCommand = 32,
		CommandFailed = 33,
		CreateDirFailed = 34,
		NoAccess = 35,
		RelativePathRejected = 36,
		UrlNotFound = 37,
		Timeout = 38,

		/// <summary>
		/// Internal codes start at 1000 and job-level codes at 4000, well above the contiguous file
		/// and command block.
		/// </summary>
		UnknownCommand = 1000,
		InternalError = 1001,

		JobException = 4000,

		Suspended = 4001,
		UnexpectedError = 4002
	};

	////////////////////////////////////////////////////////////////////////////////////
	// Command Executions

	// Possible Command Execution Results
	[Serializable]
	public enum e_WindowsCmd
	{
		/// <summary>
		/// Values after Start are implicit (Restart 1 up to Sleep 5). Inserting a member in the
		/// middle shifts every later value.
		/// </summary>
		Start = 0,
		Restart,
		Shutdown,
		Logoff,
		StandBy,
		Sleep,
	}

	// Program Command Execution
	[Serializable]
	public enum e_ProgramCmd
	{
		/// <summary>
		/// Implicit values from 0 up to Reset at 4. The same insertion rule applies.
		/// </summary>
		Start = 0,
		Restart,
		Shutdown,
		Logoff,
		Reset,
	}

	// Screenshot Quality Enumeration
	[Serializable]
	public enum e_ScreenshotQuality
	{
		Low = 10,
		Normal = 25,
		High = 50,
		Losless = 100,
	}

	// Screenshot Types
	[Serializable]
	public enum e_ScreenshotType
	{
		/// <summary>
		/// Explicit values from 0 to 3.
		/// </summary>
		JPG = 0,
		PNG = 1,
		GIFF = 2,
		BMP = 3,
	}


	////////////////////////////////////////////////////////////////////////////////////
	//
	// GarmeVan Status

	// Allgemeine SK-Administrations-Nachrichten
	public enum e_LogMessageType
	{
		// ==============================
		// Base-Messages 
		// ==================
		Generic = 0,

		// ==============================
		// SK-Administrations-Nachrichten
		// ==================
		GarmeVanGeneric = 1000,
		/// <summary>
		/// Counts up implicitly from 1001 (GarmeVanStarted) to 1019 (MonitorOn). Only 1020 and 1021
		/// stay free before GeoLocation at 1022; a third insertion would duplicate that value,
		/// which C# accepts without an error.
		/// </summary>
		GarmeVanStarted,
		GarmeVanClosed,
		GarmeVanCrashed,

		Navigation,
		FrameNavigation,

		SessionEnd,
		SessionBegin,

		Printer,
		EMail,
		DialUpGeneric,
		DialUpConnected,
		DialUpDisconnected,
		Script,
		CustomEvent,
		EmergencyReboot,
		StandBy,
		StandByResume,
		MonitorOff,
		MonitorOn,

		GeoLocation = 1022,
		PnPWatcher = 1023,

		/// <summary>
		/// Forward references are legal in enum initialisers. These aliases equal 1024 and 1025, so
		/// the string form of those values may come out under either name.
		/// </summary>
		EmergencyScreenStarted = EmergencyModeStarted,
		EmergencyScreenStopped = EmergencyModeStopped,

		EmergencyModeStarted = 1024,
		EmergencyModeStopped = 1025,

		MaintenanceModeStarted = 1026,
		MaintenanceModeStopped = 1027,


		// ==============================
		// SiteSkin
		// ==================
		SiteSkinGeneric = 1100,


		// ==============================
		// SiteCoach
		// ==================
		SiteCoachGeneric = 3000,


		// ==============================
		// SiteDog
		// ==================
		SiteDogGeneric = 4000,


		// ==============================
		// SiteCam
		// ==================
		SiteCamGeneric = 5000,


		// ==============================
		// SiteRemote
		// ==================
		SiteRemoteGeneric = 6000,

		/// <summary>
		/// Implicit values from 6001 (SiteRemoteStartup) to 6009 (SiteRemoteKioskNotRunning).
		/// </summary>
		SiteRemoteStartup,
		SiteRemoteShutdown,

		SiteRemoteInvalidTime,
		SiteRemoteTrafficExceeded,
		SiteRemoteLicenseExceeded,

		SiteRemoteLogLimiter,
		SiteRemoteErrorLimiter,

		SiteRemoteMachineTimeout,
		SiteRemoteKioskNotRunning,
		

		// ==============================
		// Remote Client
		// ==================
		RemoteClientStartup = 7000,
		/// <summary>
		/// RemoteClientShutdown is 7001 and SystemActivityEvent is 7002. Values 7003, 7004 and 7007
		/// have no name.
		/// </summary>
		RemoteClientShutdown,

		SystemActivityEvent,

		ApplicationStarted = 7005,
		ApplicationClosed,

		ApplicationFrozen = 7008,
		ApplicationRunning,


		// ==============================
		// Content Management
		// ==================
		SynchronizationStarted = 8000,
		/// <summary>
		/// Implicit values from 8001 to 8004. The project player codes follow at 8010 and 8011.
		/// </summary>
		SynchronizationFinished,
		SynchronizationSuspended,
		SynchronizationResumed,
		SynchronizationStopped,


		// ==============================
		// Project Player
		// ==================
		ProjectPlayerError = 8010,
		ProjectPlayerNoError,

		TeredoIPv6GettingFailed = 8100
	}

	// Client System activity events
	public enum e_SystemActivityEvent
	{
		/// <summary>
		/// Boot through MonitorOff take the implicit values 0 to 7.
		/// </summary>
		Boot = 0,
		Reboot,
		Shutdown,
		StandBy,
		StandByResume,
		Crashed,
		MonitorOn,
		MonitorOff,

		/// <summary>
		/// Min and Max bound ranges for inclusive checks such as UserMin &lt;= v &amp;&amp; v &lt;=
		/// UserMax. UserMax is the literal 17, which equals UserLogoffRemotely, so a new user event
		/// added after it needs UserMax raised.
		/// </summary>
		UserMin = 10,

		UserLogon = 10,
		UserLogoff,
		UserUnlock,
		UserLock,
		UserIdle,
		UserIdleResumed,
		UserLogonRemotely,
		UserLogoffRemotely,

		UserMax = 17,


		/// <summary>
		/// AppStarted (20) through AppCrashed (24) fill the range exactly. AppMax is also a
		/// literal, so it must be kept in step by hand.
		/// </summary>
		AppMin = 20,

		AppStarted = 20,
		AppClosed,
		AppIdle,
		AppIdleResumed,
		AppCrashed,

		AppMax = 24,

		MaintenanceModeStarted = 30,
		MaintenanceModeStopped,

		/// <summary>
		/// Aliases of 32 and 33, declared before their targets.
		/// </summary>
		EmergencyScreenStarted = EmergencyModeStarted,
		EmergencyScreenStopped = EmergencyModeStopped,

		EmergencyModeStarted = 32,
		EmergencyModeStopped,


		/// <summary>
		/// The system events form two ranges, 0 to 7 and 30 to 33. These bounds refer to members
		/// rather than literals, so they follow their targets if those values change.
		/// </summary>
		SystemMin1 = Boot,
		SystemMax1 = MonitorOff,

		SystemMin2 = MaintenanceModeStarted,
		SystemMax2 = EmergencyModeStopped,

		// Reported by the service host, the session monitor, the job runner and the kiosk (by name)
		e_ApplicationMonitorDetached = 40,
		/// <summary>
		/// Continues implicitly from 41 up to ApplicationRestarting at 58. All of these lie outside
		/// every Min/Max range, so range checks classify them as neither user, app nor system
		/// events.
		/// </summary>
		e_ApplicationRestarted,
		SleepState,
		SleepStateQuery,
		DesktopSwitch,
		PowerManagementSuspend,
		PowerManagementResume,
		ExecutionStart,
		ExecutionStop,
		IdleStarted,
		IdleEnded,
		RightsAvailable,
		RightsBlocked,
		NoSupport,
		LocalActive,
		NoUserSelected,
		PasswordsMismatch,
		ApplicationClosing,
		ApplicationRestarting,
	}


	// Datentyp der Statistik-/ Performance-Samples
	public enum e_StatisticsValueType
	{
		/// <summary>
		/// The values are grouped by tens, and there is no member for 0, so the default value has
		/// no name.
		/// </summary>
		Int32 = 11,
		Int64 = 12,
		Float = 20,
		Double = 21,
		Boolean = 30
	}
}
