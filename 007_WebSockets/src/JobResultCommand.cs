using System;

using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Net.WebSockets;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Common;

using ClientCommandData = Dralevio.Longinus.Client.Net.WebSockets.Commands.ClientCommandData;

internal sealed class JobResultCommand : ClientCommandBase
{
	private string m_jobId;
	private e_JobResult m_result;
	private ushort m_progress;
	private string m_errorMessage;
	private int m_errorCode;
	private e_JobExecutionState m_state;

	private readonly JobResultCommandResponse m_response;


	public JobResultCommand (string jobId, ushort progress, e_JobResult result, string errorMessage, int errorCode, e_JobExecutionState state, out JobResultCommandResponse response)
		: base (Names.JobResultCommandName, 1)
	{
		m_response = response = new JobResultCommandResponse ();
		m_response.HasToBeRemoved = true;

		m_jobId = jobId;
		m_progress = progress;
		m_result = result;
		m_errorMessage = errorMessage;
		m_errorCode = errorCode;
		m_state = state;
	}

	public JobResultCommand (IClientJob job, out JobResultCommandResponse response)
		: this (job.JobIdx, job.Progress, job.Result, job.ErrorMessage, job.ErrorCode, job.State, out response)
	{
	}

	public override ClientCommandData GetData ()
	{
		var jobResult = new JobResult
		{
			JobId = m_jobId,
			Progress = m_progress,
			Result = m_result.ToString (),
			ErrorCode = m_errorCode,
			State = m_state.ToString (),
			ErrorMessage = m_errorMessage
		};

		return new ClientCommandData (Names.JobResultCommandName, jobResult);
	}

	public override Type GetResultType ()
	{
		return typeof (EmptyCommandResult);
	}
}
