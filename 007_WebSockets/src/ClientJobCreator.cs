/*
 * Builds client jobs by type name; only the stop job is known, matched case-insensitively, and it
 * receives whatever context was last set.
 */
using System;
using Dralevio.Longinus.Client.Net;

internal sealed class ClientJobCreator : IClientJobCreator
{
	private LicenseDataSource jobContext;

	public LicenseDataSource GetJobContext()
	{
		return this.jobContext;
	}

	public void SetJobContext(LicenseDataSource context)
	{
		this.jobContext = context;
	}

	public string[] SupportedJobs => new[] { StopJob.JobName };

	public IClientJob Create(string type)
	{
		if (String.Equals(type, StopJob.JobName, StringComparison.OrdinalIgnoreCase))
			return new StopJob(this.GetJobContext());

		// Any other or null type yields null.
		return null;
	}

	public bool IsSupported(string type)
	{
		return String.Equals(type, StopJob.JobName, StringComparison.OrdinalIgnoreCase);
	}
}
