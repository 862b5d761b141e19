/*
 * Runs the client's job queue. Job requests arrive through EnqueueNextJob and one background loop,
 * started by OnStartAsync on the supplied scheduler, executes them one at a time. Each outcome
 * goes to the registered next-job handlers. The loop waits while the web socket is disconnected.
 * When the queue is empty it sends results of finished jobs, then sleeps until a new request or a
 * job state change. After 15 idle seconds it expires stale suspended jobs and restarts persistent
 * or suspended ones. A SuspendedJob placeholder holds each job deferred because it needs an idle
 * user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft;
using Microsoft.VisualStudio.Threading;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Processing;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Net.WebSockets;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Common;

internal sealed class JobDispatcher : ProcessorWithCancellationToken
{
	/// <summary>
	/// How long the empty-queue wait lasts before the loop gives up waiting and tries to restart
	/// deferred work.
	/// </summary>
	private static readonly TimeSpan JOB_IDLE_TIME_TIMEOUT = TimeSpan.FromSeconds(15);

	private readonly IClientJobManager m_JobManager;
	private readonly IClientJobCreator m_JobCreator;
	private readonly AsyncManualResetEvent m_CommandReceivedEvent = new(false);
	/// <summary>
	/// Pending requests with their message context; every access is under a lock on the queue
	/// itself, because enqueuers run on other threads than the loop.
	/// </summary>
	private readonly Queue<(MessageContext context, NextJob job)> m_NextJobReceived = new();
	private readonly Func<bool> m_DoNotSuspendJobFunc;
	private readonly JobSuspender m_JobSuspender;
	private readonly TaskScheduler m_TaskScheduler;
	private Task? m_ProcessTask;
	private readonly IMaintenanceScreenJobController m_MaintenanceScreenJobController;
	private Action<NextJob, NextJobResult>? m_NextJobResult;
	private Action<IClientJob>? m_JobRequired;
	private k_ClientConnection? m_Connection;
	/// <summary>
	/// Incremented per enqueue and used only in the trace message.
	/// </summary>
	private int m_JobStackCounter;

	public JobDispatcher(ILoggerFactory loggerFactory, JobSuspender jobSuspender, IClientJobManager jobManager, IClientJobCreator jobCreator,
		IMaintenanceScreenJobController maintenanceScreenJobController, Func<bool> doNotSuspendJobFunc, TaskScheduler taskScheduler)
		: base(loggerFactory.Create(nameof(JobDispatcher)))
	{
		Requires.NotNull(jobManager, nameof(jobManager));
		Requires.NotNull(jobCreator, nameof(jobCreator));
		Requires.NotNull(doNotSuspendJobFunc, nameof(doNotSuspendJobFunc));
		Requires.NotNull(jobSuspender, nameof(jobSuspender));
		Requires.NotNull(maintenanceScreenJobController, nameof(maintenanceScreenJobController));
		Requires.NotNull(taskScheduler, nameof(taskScheduler));

		m_TaskScheduler = taskScheduler;
		m_DoNotSuspendJobFunc = doNotSuspendJobFunc;
		m_JobSuspender = jobSuspender;
		m_JobManager = jobManager;
		m_JobCreator = jobCreator;
		m_MaintenanceScreenJobController = maintenanceScreenJobController;
	}

	/// <summary>
	/// Lock-free subscribe: the combined delegate is published only if the field still holds the
	/// value it was built from; otherwise the loop retries with the newer value, so concurrent adds
	/// or removes are not lost.
	/// </summary>
	public void AddNextJobHandler(Action<NextJob, NextJobResult> action)
	{
		Action<NextJob, NextJobResult>? original = m_NextJobResult;
		Action<NextJob, NextJobResult>? current;

		do
		{
			current = original;

			Action<NextJob, NextJobResult>? value = (Action<NextJob, NextJobResult>?)Delegate.Combine(current, action);
			original = Interlocked.CompareExchange(ref m_NextJobResult, value, current);
		} while (original != current);
	}

	/// <summary>
	/// Same compare-and-swap retry as AddNextJobHandler, using Delegate.Remove; removing a handler
	/// that is not subscribed leaves the list unchanged.
	/// </summary>
	public void RemoveNextJobHandler(Action<NextJob, NextJobResult> action)
	{
		Action<NextJob, NextJobResult>? original = m_NextJobResult;
		Action<NextJob, NextJobResult>? current;

		do
		{
			current = original;

			Action<NextJob, NextJobResult>? value = (Action<NextJob, NextJobResult>?)Delegate.Remove(current, action);
			original = Interlocked.CompareExchange(ref m_NextJobResult, value, current);
		} while (original != current);
	}

	/// <summary>
	/// Subscribers are invoked by ExecuteActiveJob just before a job's command runs.
	/// </summary>
	public void AddJobStartedHandler(Action<IClientJob> action)
	{
		Action<IClientJob>? original = m_JobRequired;
		Action<IClientJob>? current;

		do
		{
			current = original;

			Action<IClientJob>? value = (Action<IClientJob>?)Delegate.Combine(current, action);
			original = Interlocked.CompareExchange(ref m_JobRequired, value, current);
		} while (original != current);
	}

	public void RemoveJobStartedHandler(Action<IClientJob> action)
	{
		Action<IClientJob>? original = m_JobRequired;
		Action<IClientJob>? current;

		do
		{
			current = original;

			Action<IClientJob>? value = (Action<IClientJob>?)Delegate.Remove(current, action);
			original = Interlocked.CompareExchange(ref m_JobRequired, value, current);
		} while (original != current);
	}

	public k_ClientConnection? GetConnection() => m_Connection;

	public void SetConnection(k_ClientConnection? connection)
	{
		m_Connection = connection;
	}

	/// <summary>
	/// Setting the event after the enqueue wakes the loop if it is blocked in the idle wait.
	/// </summary>
	public void EnqueueNextJob(MessageContext context, NextJob job)
	{
		Requires.NotNull(job, nameof(job));

		lock (m_NextJobReceived)
		{
			m_NextJobReceived.Enqueue((context, job));
		}

		m_CommandReceivedEvent.Set();
		Interlocked.Increment(ref m_JobStackCounter);
		Log.Trace("Enqueued next job to process {job} ({stackCount})", job.Command, m_JobStackCounter);
	}

	/// <summary>
	/// The loop only ends through the token; any other exception is logged and the next iteration
	/// starts.
	/// </summary>
	private async Task ProcessJobQueue(CancellationToken token)
	{
		// Reconnect backoff: 500, 1000, … up to 5000 ms, then it stays at 5000.
		int delayTime = 500;
		// Counts jobs dequeued since the last idle pass, so finished-job results are not sent on
		// the first idle pass right after processing.
		int processDelayCounter = 0;

		while (!token.IsCancellationRequested)
		{
			try
			{
				if (GetConnection()?.GetSession().GetWebSocketClient().IsConnected != true)
				{
					await Task.Delay(delayTime, token);

					if (delayTime < 5_000)
					{
						delayTime += 500;
					}

					continue;
				}

				// Reset happens before the queue count is read, so an enqueue racing with this
				// check sets the event again and the wait below returns at once instead of missing
				// it.
				m_CommandReceivedEvent.Reset();

				int stackCount = 0;

				lock (m_NextJobReceived)
				{
					stackCount = m_NextJobReceived.Count;
				}

				if (stackCount == 0)
				{
					bool restartSuspendedJob = false;

					try
					{
						if (processDelayCounter == 0)
						{
							await SendJobResultOfFinishedJobs();
						}

						processDelayCounter = 0;

						// A TimeoutException from the idle wait is expected and selects the
						// restart path; cancellation raises OperationCanceledException, handled by
						// the outer catch.
						await m_CommandReceivedEvent.WaitAsync().WithTimeout(JOB_IDLE_TIME_TIMEOUT).WithCancellation(token);
						Log.Trace("Exit job processing wait");
					}
					catch (TimeoutException)
					{
						restartSuspendedJob = true;
					}

					if (restartSuspendedJob)
					{
						Log.Trace("Timeout restarting suspended job with full screen");
						await RestartSuspendedJobs(token);
					}
				}
				else
				{
					Log.Trace("Start processing jobs");
					processDelayCounter++;

					MessageContext context;
					NextJob job;

					lock (m_NextJobReceived)
					{
						(context, job) = m_NextJobReceived.Dequeue();
					}

					// A null job means the creator returned nothing for the command; the request
					// is then answered with a Suspended result.
					IClientJob? activeJob = BuildAndConfigureJob(context.MessageAddress, job);

					if (activeJob is null)
					{
						m_NextJobResult?.Invoke(job, BuildSuspendedJobResult(job));
						continue;
					}

					Log.Trace("Start processing job {name}", activeJob.Name);
					NextJobResult jobResult = await ExecuteActiveJob(activeJob);
					m_NextJobResult?.Invoke(job, jobResult);
				}
			}
			catch (OperationCanceledException)
			{
				Log.Trace("Is OperationCanceledException: Request cancellation of job stack processing");
			}
			catch (Exception ex)
			{
				Log.Info(ex, "Error on processing job stack: {message}", ex.Message);
			}

			// Update stop conditions
			IEnumerable<IClientJob> maintenanceScreenJobs = m_JobManager.GetJobs().Where(j => j.IsMaintenanceScreenRequired);

			m_MaintenanceScreenJobController.UpdateStopConditionsOrDeactivate(maintenanceScreenJobs.Any(), false);
		}
	}

	protected override async Task OnStartAsync()
	{
		// StartNew with an async lambda yields Task<Task>; awaiting it unwraps the inner task, so
		// m_ProcessTask tracks the whole loop, not just its first synchronous part.
		m_ProcessTask = await Task.Factory.StartNew(() => ProcessJobQueue(StopCancellationToken), StopCancellationToken, TaskCreationOptions.DenyChildAttach, m_TaskScheduler);
		Log.Debug("Task of processor was created and started");
	}

	protected override Task OnStopAsync()
	{
		Log.Debug("ClientProcessor job stack task stopped");

		// The returned task completes when the loop observes StopCancellationToken; this assumes
		// OnStartAsync has run.
		Task task = m_ProcessTask!;
		m_ProcessTask = null;

		return task;
	}

	/// <summary>
	/// Needs a live connection; the loop calls it only after its connection check. Each Done or
	/// Error job is reported to its sender, then removed and disposed only if this call removed it.
	/// </summary>
	private async Task SendJobResultOfFinishedJobs()
	{
		foreach (IClientJob job in m_JobManager.GetJobs())
		{
			if (job.State is e_JobExecutionState.Done or e_JobExecutionState.Error)
			{
				UpdateMaintenanceScreenState(job);

				using (IClientCommand jobResultCommand = GetConnection()!.CommandFactory.JobResultClientCommand(job, out JobResultCommandResponse _))
				{
					await GetConnection()!.SendCommandAsync(jobResultCommand, job.SenderAddress);
				}

				if (m_JobManager.TryRemoveJob(job) && job is IDisposable disposable)
				{
					disposable.Dispose();
				}

				Log.Debug("Sent result of finished job {name} ({jobId})", job.Name, job.JobIdx);
			}
		}
	}

	private async Task SendJobResultOfStaledSuspendedJobs()
	{
		// Materialized with ToArray because the loop removes jobs from the manager while
		// iterating.
		IClientJob[] jobs = m_JobManager.GetJobs().Where(j => j is SuspendedJob suspendedJob && suspendedJob.IsTimedOut).ToArray();

		foreach (IClientJob job in jobs)
		{
			Log.Info("Send job suspend {name}", ((SuspendedJob)job).NameOfJobToSuspend);

			string argument = "SuspendTimeout";
			using IClientCommand jobResultCommand = GetConnection()!.CommandFactory.JobResultClientCommand(job.JobIdx, 0, e_JobResult.Timeout, argument, 1234, e_JobExecutionState.Error);

			await GetConnection()!.SendCommandAsync(jobResultCommand, job.SenderAddress);
			m_JobManager.TryRemoveJob(job);
		}
	}

	/// <summary>
	/// Labelled Suspended with state Done, so the requester sees the request closed without the job
	/// running.
	/// </summary>
	private NextJobResult BuildSuspendedJobResult(NextJob jobRequest)
	{
		Log.Debug("Build SuspendJobResult {command}", jobRequest.Command);

		return new NextJobResult
		{
			JobId = jobRequest.JobId,
			Progress = 0,
			Result = e_JobResult.Suspended,
			ErrorCode = 0,
			ErrorMessage = "Job execution was suspended",
			State = e_JobExecutionState.Done
		};
	}

	private async Task<NextJobResult> ExecuteActiveJob(IClientJob jobToExecute)
	{
		// Only user jobs are registered here. If registration fails and a job with the same index
		// exists, that job's current status is reported instead of running a second copy.
		if (jobToExecute.IsUserJob() && !m_JobManager.TryAddJob(jobToExecute))
		{
			m_MaintenanceScreenJobController.JobSequenceFailed();
			bool jobFound = m_JobManager.TryGetJob(jobToExecute.JobIdx, out IClientJob? newJob);

			return jobFound ? NextJobResult.FromClientJob(newJob!) : new NextJobResult
			{
				JobId = jobToExecute.JobIdx,
				Progress = 0,
				Result = e_JobResult.UnexpectedError,
				ErrorCode = 0,
				ErrorMessage = "Received unexpected new job command",
				State = e_JobExecutionState.Error
			};
		}

		// Job-started subscribers run before the command, so they see the job before any state
		// change it makes.
		m_JobRequired?.Invoke(jobToExecute);

		if (jobToExecute.IsMaintenanceScreenRequired)
		{
			m_MaintenanceScreenJobController.JobSequenceDetected();
		}

		// A throwing command is turned into an UnexpectedError result with state Done rather than
		// ending the loop.
		try
		{
			await jobToExecute.Command(m_JobSuspender, e_JobCommands.Handle);
			NextJobResult jobResult = NextJobResult.FromClientJob(jobToExecute);

			if (jobResult.State is e_JobExecutionState.Done or e_JobExecutionState.Error)
			{
				UpdateMaintenanceScreenState(jobToExecute);
			}

			return jobResult;
		}
		catch (Exception ex)
		{
			return new NextJobResult
			{
				JobId = jobToExecute.JobIdx,
				Progress = 0,
				Result = e_JobResult.UnexpectedError,
				ErrorCode = 0,
				ErrorMessage = ex.Message,
				State = e_JobExecutionState.Done
			};
		}
	}

	/// <summary>
	/// Runs the real job when suspension is turned off or the arguments do not require an idle
	/// user; otherwise a SuspendedJob placeholder keeps the command name for a later restart.
	/// </summary>
	private IClientJob? BuildAndConfigureJob(string senderAddress, NextJob jobRequest)
	{
		IClientJob? job = null;

		if (m_DoNotSuspendJobFunc() == true || SuspendedJob.IsUserIdleRequired(jobRequest.Arguments) == false)
		{
			job = m_JobCreator.Create(jobRequest.Command);

			if (job is not null)
			{
				// Each state change wakes the idle wait, so a job that finishes in the background
				// gets its result sent promptly.
				job.StateChangedEvent += (_, _) => m_CommandReceivedEvent.Set();
			}
		}
		else
		{
			job = new SuspendedJob(jobRequest.Command);
			Log.Debug("Suspend job execution on connection with full screen: {command}", jobRequest);
		}

		if (job is not null)
		{
			job.JobIdx = jobRequest.JobId;
			job.Arguments = jobRequest.Arguments;
			job.SenderAddress = senderAddress;
			job.Connection = GetConnection();
		}

		return job;
	}

	private void UpdateMaintenanceScreenState(IClientJob job)
	{
		if (!job.IsMaintenanceScreenRequired)
		{
			return;
		}

		// For example, Done with Result Timeout, or any Error state, counts as a failed sequence;
		// Done with Success, or a still-running state, counts as detected.
		if ((job.Result != e_JobResult.Success && job.State == e_JobExecutionState.Done) || job.State == e_JobExecutionState.Error)
		{
			m_MaintenanceScreenJobController.JobSequenceFailed();
			return;
		}

		m_MaintenanceScreenJobController.JobSequenceDetected();
	}

	/// <summary>
	/// Picks the first persistent job not yet started since it was loaded and removes it from the
	/// manager before execution; ExecuteActiveJob registers user jobs again through TryAddJob.
	/// </summary>
	private IClientJob? TakeUnstartedPersistentJob()
	{
		IClientJob? job = m_JobManager.GetJobs().FirstOrDefault(j => j is IPersistentClientJob persistentJob && !persistentJob.IsStartedAfterLoad);

		if (job is not null)
		{
			m_JobManager.TryRemoveJob(job);
			job.Connection = GetConnection();
		}

		return job;
	}

	/// <summary>
	/// Only when suspension is currently turned off: the first placeholder is removed and rebuilt
	/// into a NextJob with its original command, arguments and index. Building it again while
	/// suspension is off creates the real job.
	/// </summary>
	private bool TryTakeSuspendedJob(out NextJob? nextJob, out string? senderAddress)
	{
		nextJob = null;
		senderAddress = null;

		if (m_DoNotSuspendJobFunc())
		{
			IClientJob? job = m_JobManager.GetJobs().FirstOrDefault(j => j is SuspendedJob);

			if (job is not null)
			{
				m_JobManager.TryRemoveJob(job);

				nextJob = new NextJob
				{
					Command = ((SuspendedJob)job).NameOfJobToSuspend,
					Arguments = job.Arguments,
					JobId = job.JobIdx
				};

				senderAddress = job.SenderAddress;

				Log.Info("Restart suspended job {nextJob}", nextJob);
			}
		}

		return nextJob is not null;
	}

	/// <summary>
	/// Order: send finished results, expire timed-out placeholders, then run at most one job,
	/// persistent ones before suspended ones. A final send reports that job if it already ended,
	/// since ExecuteActiveJob's return value is discarded here.
	/// </summary>
	private async Task RestartSuspendedJobs(CancellationToken token)
	{
		if (token.IsCancellationRequested)
		{
			return;
		}

		await SendJobResultOfFinishedJobs();
		await SendJobResultOfStaledSuspendedJobs();

		IClientJob? activeJob = TakeUnstartedPersistentJob();

		if (activeJob is null && TryTakeSuspendedJob(out NextJob? nextJob, out string? senderAddress))
		{
			activeJob = BuildAndConfigureJob(senderAddress!, nextJob!);
		}

		if (activeJob is not null)
		{
			await ExecuteActiveJob(activeJob);
		}

		await SendJobResultOfFinishedJobs();
	}
}
