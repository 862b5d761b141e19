using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

/// <summary>
/// Base of the jobs this client runs for the server: Command runs RunMethod and marks the job Done or Error.
/// </summary>
internal abstract class k_ClientJobBase : IClientJob
{
	private e_JobExecutionState state;

	protected k_ClientJobBase(string name)
	{
		this.Name = name;
	}

	public event EventHandler StateChangedEvent;

	public string Name { get; }

	public string ErrorMessage { get; protected set; }

	public int ErrorCode { get; protected set; }

	public ushort Progress { get; protected set; }

	public e_JobResult Result { get; protected set; }

	public e_JobExecutionState State
	{
		get => this.state;
		set
		{
			this.state = value;
			this.StateChangedEvent?.Invoke(this, EventArgs.Empty);
		}
	}

	public IDictionary<string, string> Arguments { get; set; } = new Dictionary<string, string>();

	public virtual bool IsMaintenanceScreenRequired => false;

	public IClientCommandSender Connection { get; set; }

	public string JobIdx { get; set; }

	public string SenderAddress { get; set; }

	public async Task<bool> Command(ISuspendNextJob suspender, e_JobCommands ae_Command)
	{
		this.State = e_JobExecutionState.Running;
		try
		{
			bool done = await this.RunMethod(suspender);
			this.Result = done ? e_JobResult.Success : e_JobResult.UnexpectedError;
			if (this.State == e_JobExecutionState.Running)
				this.State = done ? e_JobExecutionState.Done : e_JobExecutionState.Error;
			return done;
		}
		catch (Exception ex)
		{
			this.Result = e_JobResult.UnexpectedError;
			this.ErrorMessage = ex.Message;
			this.State = e_JobExecutionState.Error;
			return false;
		}
	}

	protected abstract Task<bool> RunMethod(ISuspendNextJob suspendNextJob);
}
