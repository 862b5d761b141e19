using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

/// <summary>
/// Stands for a job that asks for an idle user while the kiosk is busy; it is restarted later or reported as timed out.
/// </summary>
internal sealed class SuspendedJob : k_ClientJobBase
{
	public const string UserIdleRequiredArgument = "userIdleRequired";

	private static readonly TimeSpan SuspendTimeout = TimeSpan.FromMinutes(60);

	private readonly DateTime created = DateTime.UtcNow;

	public SuspendedJob(string nameOfJobToSuspend)
		: base(nameOfJobToSuspend)
	{
		this.NameOfJobToSuspend = nameOfJobToSuspend;
		this.State = e_JobExecutionState.Paused;
	}

	public string NameOfJobToSuspend { get; }

	public bool IsTimedOut => DateTime.UtcNow - this.created > SuspendTimeout;

	public static bool IsUserIdleRequired(IDictionary<string, string> arguments)
	{
		return arguments != null && arguments.TryGetValue(UserIdleRequiredArgument, out string value) && bool.TryParse(value, out bool required) && required;
	}

	protected override Task<bool> RunMethod(ISuspendNextJob suspendNextJob)
	{
		this.State = e_JobExecutionState.Paused;
		return Task.FromResult(true);
	}
}
