using System;
using System.IO;

using Microsoft;

using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Longinus.Client.Net.WebSockets;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Common.Blackboard;

using static Dralevio.Longinus.Common.Blackboard.k_ClassPath<Dralevio.Longinus.Common.Blackboard.CtS>;

using ClientCommandData = Dralevio.Longinus.Client.Net.WebSockets.Commands.ClientCommandData;

internal sealed class BlackboardDataSource : DelayedDataSource<ClientCommandData, ClientCommandResult>
{
	private static TimeSpan minDelay = TimeSpan.FromMinutes (1);

	#region fields

	private BlackboardSyncCommand? m_jobsFactory;
	private readonly IBlackboardManager m_agentBlackboard;
	private readonly ILoggerFactory m_loggerFactory;

	#endregion fields


	#region construction & destruction

	public BlackboardDataSource (ILoggerFactory logger, IBlackboardManager agentBlackboard)
		: base (logger.Create (Names.Blackboard_JobCommandDataSource), Names.Blackboard_JobCommandDataSource,
			  new DelayStrategy (minDelay, true), true)
	{
		Requires.NotNull (logger, nameof (logger));
		Requires.NotNull (agentBlackboard, nameof (agentBlackboard));

		m_agentBlackboard = agentBlackboard;
		m_agentBlackboard.AddChangeHandler (FP, e_BlackboardChangeType.StandardChange, OnBlackboardChanged);

		m_loggerFactory = logger;
	}

	public override void Close ()
	{
		m_agentBlackboard.RemoveChangeHandler (OnBlackboardChanged);

		base.Close ();
	}

	#endregion construction & destruction


	#region TargetedDataSource

	public override string Target => Names.VortexName;

	public override string? Address => null;

	#endregion TargetedDataSource


	#region DataSourceBase

	public override bool TryGetData (out ClientCommandData data)
	{
		// Reset HasData flag
		UpdateHasData (false);

		m_jobsFactory = new BlackboardSyncCommand (m_loggerFactory, m_agentBlackboard, FP, k_ClassPath<StC>.FP);
		data = m_jobsFactory.GetData ();
		return true;
	}

	public override void DataProcessed (ClientCommandResult result)
	{
		Assumes.NotNull (m_jobsFactory);

		m_jobsFactory.ProcessResult (result);
		DoUpdateStatus ();
	}

	public override Type GetResultType ()
	{
		Assumes.NotNull (m_jobsFactory);

		return m_jobsFactory.GetResultType ();
	}

	public override void DataSendingFailed (SendingFailedException exception)
	{
		Assumes.NotNull (m_jobsFactory);

		Requires.NotNull (exception, nameof (exception));

		UpdateHasData (true);
		DoUpdateStatus ();
	}

	public override void DataProcessingFailed (TargetException exception)
	{
		Assumes.NotNull (m_jobsFactory);

		Requires.NotNull (exception, nameof (exception));

		UpdateHasData (true);
		DoUpdateStatus ();
	}

	#endregion DataSourceBase


	#region private methods

	private void OnBlackboardChanged (int instanceId, string className,
		e_BlackboardChangeType changeType, string path, r_Expirable? oldValue, r_Expirable? newValue)
	{
		UpdateHasData (true);
	}

	private void DoUpdateStatus ()
	{
		m_jobsFactory = null;
	}

	#endregion private methods
}
