using System;
using System.Threading.Tasks;
using Dralevio.Framework.JsonRpc;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

/// <summary>
/// Takes a server job (NextJob), hands it to the dispatcher and answers with its NextJobResult.
/// </summary>
internal sealed class JobRpcProcessor : RpcProcessorBase
{
	private readonly JobDispatcher dispatcher;

	public JobRpcProcessor(MessageContext messageContext, JobDispatcher dispatcher)
		: base(messageContext, nameof(JobRpcProcessor))
	{
		this.dispatcher = dispatcher;
	}

	[RpcCallableMethod]
	public async Task<NextJobResult> NextJob(NextJob job)
	{
		var answer = new TaskCompletionSource<NextJobResult>(TaskCreationOptions.RunContinuationsAsynchronously);
		Action<NextJob, NextJobResult> handler = (done, result) =>
		{
			if (ReferenceEquals(done, job))
				answer.TrySetResult(result);
		};

		this.dispatcher.AddNextJobHandler(handler);
		try
		{
			this.dispatcher.EnqueueNextJob(this.messageContext, job);
			return await answer.Task;
		}
		finally
		{
			this.dispatcher.RemoveNextJobHandler(handler);
		}
	}
}
