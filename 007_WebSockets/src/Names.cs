// Names of the server's targets and commands and of the client's data sources (plain text: the wire names are not in
// the code; the stand-in server in stubs/ManagementServer answers whatever these hold).
internal static class Names
{
	public const string VortexName = "Vortex";
	public const string Blackboard_JobCommandDataSource = "BlackboardDataSource";
	public const string Sources_SendLogger = "LogMessageDataSource";
	public const string JobResultCommandName = "JobResult";
	public const string SessionEventCommandName = "SessionEvents";
	public const string CreateScreenshotCommandName = "CreateScreenshot";
	public const string ScreenshotTimeoutMessage = "Taking the screenshot timed out.";
	public const string GetStatisticsCommandName = "DiskInfo";
	public const string PerformanceCommandName = "PerformanceCounters";
	public const string WmiCommandName = "WmiInstances";
	public const string InstrumentationCategoryName = "GarmeVan Instrumentation";
}

internal static class Command
{
	public const string BoardSync = "BlackboardSync";
}

internal static class LogMessageTarget
{
	public const string NameConstant = "LogMessages";
}

internal static class EventLodTarget
{
	public const string TargetName = "SessionEvents";
	public const string TargetAddress = "SessionEventDataSource";
}

internal static class StatisticsTarget
{
	public const string TargetName = "Statistics";
}

internal static class SystemClockTarget
{
	public const string TargetName = "SystemClock";
}

internal static class ArrayChecks
{
	public static bool IsNotEmpty<T>(T[] array) => array != null && array.Length > 0;
}
