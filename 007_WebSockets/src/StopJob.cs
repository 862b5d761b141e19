/*
 * A client job that asks the license data source to refresh, marks itself finished and reports
 * success at once, without awaiting anything.
 */
using System.Threading.Tasks;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

internal sealed class StopJob : k_ClientJobBase
{
	public static readonly string JobName = ResourceStringDecoder.GetString(-1797218845);

	private readonly LicenseDataSource licenseDataSource;

	public StopJob(LicenseDataSource licenseDataSource)
		: base(JobName)
	{
		this.licenseDataSource = licenseDataSource;
	}

	protected override Task<bool> RunMethod(ISuspendNextJob suspendNextJob)
	{
		// A null data source is allowed. The job then only sets its state and returns true.
		this.licenseDataSource?.ForceRefresh();

		this.State = e_JobExecutionState.Finished;

		return Task.FromResult(true);
	}
}
