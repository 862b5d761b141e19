using System;
using Dralevio.Longinus.Client.Net;

/// <summary>
/// Jobs ask through it that the next job waits; the target dispatcher holds new requests back meanwhile.
/// </summary>
internal sealed class JobSuspender : ISuspendNextJob
{
	private DateTime suspendedUntil = DateTime.MinValue;

	public bool IsNextJobSuspended => DateTime.UtcNow < this.suspendedUntil;

	public void Suspend(TimeSpan suspendInterval)
	{
		this.suspendedUntil = DateTime.UtcNow + suspendInterval;
	}
}
