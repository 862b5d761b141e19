/*
 * Runs a group of processors for the lifetime of one hub client. StartAsync subscribes to the
 * client's connection-closed event and starts the processors in array order, and StopAsync
 * unsubscribes and stops them in reverse order. CloseAsync stops everything, closes the client,
 * disposes the processors that support async disposal and then disposes the security context. A
 * null hubClient marks the closed state, after which StartAsync and StopAsync throw
 * ObjectDisposedException. A closed connection is reported to subscribers through FailedAsync.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Security;
using Dralevio.Framework.Processing;

namespace Dralevio.Framework.Net.Hubs
{
	public class HubClientProcessorBase : IHubClientProcessor<IHubClient>, IProcessor
	{
		#region Instance Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ILogger m_log;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ISecurityContext m_context;

		/// <summary>
		/// Set only through PrepareToShutDown, and this class reads it only through the
		/// IsShuttingDown property.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool m_isShuttingDown;

		#endregion

		#region Protected Fields

		protected readonly IProcessor[] processors;

		/// <summary>
		/// Becomes null once CloseAsync has closed the client, and IsClosed reads this null as the
		/// closed state.
		/// </summary>
		protected IHubClient hubClient;

		#endregion

		#region Constructors

		/// <summary>
		/// The order of processors matters: for [A, B], StartAsync starts A and then B, and
		/// StopAsync stops B and then A.
		/// </summary>
		public HubClientProcessorBase(ILogger log, ISecurityContext context, IHubClient hubClient, params IProcessor[] processors)
		{
			Requires.NotNull(context, nameof(context));
			Requires.NotNull(hubClient, nameof(hubClient));
			Requires.NotNull(log, nameof(log));
			Requires.NotNull(processors, nameof(processors));

			this.hubClient = hubClient;

			ExecutionContext = context;
			this.processors = processors;

			// Init members
			Log = log;
		}

		#endregion

		#region Public Properties

		public ILogger Log
		{
			get => m_log;
			private set => m_log = value;
		}

		public ISecurityContext ExecutionContext
		{
			get => m_context;
			internal set => m_context = value;
		}

		public bool IsShuttingDown
		{
			get => m_isShuttingDown;
			private set => m_isShuttingDown = value;
		}

		#endregion

		#region Events

		[field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public event Func<IHubClientProcessor<IHubClient>, Task> FailedAsync;

		#endregion

		#region Public Methods

		public void PrepareToShutDown() => IsShuttingDown = true;

		/// <summary>
		/// StopAsync runs while hubClient is still set, so its ThrowIfClosed check passes. A
		/// repeated call returns early because hubClient is null by then.
		/// </summary>
		public virtual async Task CloseAsync()
		{
			// Check closed
			if (IsClosed)
				return;

			// Stop first
			await StopAsync().ConfigureAwait(false);

			await hubClient.CloseAsync().ConfigureAwait(false);
			hubClient = null;

			// Force close the processors
			if (processors != null)
			{
				// Processors that do not implement IDisposableAsync have already been stopped and
				// are not disposed here.
				foreach (var processor in processors.Where(p => p is IDisposableAsync))
				{
					Log.Trace("Closing {Processor}", processor.GetType().Name);
					await ((IDisposableAsync)processor).SafeDisposeAsync(null).ConfigureAwait(false);
				}
			}

			// Dispose the execution context
			ExecutionContext.Dispose();
		}

		#endregion

		#region Instance Properties

		public bool IsRunning { get; private set; }

		#endregion
		
		#region Public Methods - Life Cycle

		public virtual async Task StartAsync()
		{
			ThrowIfClosed();

			// The lock on the processors array covers only the check and set of IsRunning, so of
			// two concurrent calls only one goes on. The processors themselves are started outside
			// the lock.
			lock (processors)
			{
				// Check if the processor is already started
				if (IsRunning)
					return;

				// The flag is set before any processor starts, so a second StartAsync made during
				// startup returns at once.
				IsRunning = true;
			}

			// Subscribe to events
			this.hubClient.ConnectionClosedAsync += OnConnectionClosedAsync;

			Log.Trace("Starting {Context}", ExecutionContext);

			if (processors != null)
			{
				foreach (var processor in processors)
				{
					Log.Trace("Starting {Processor}", processor.GetType().Name);
					await processor.StartAsync().ConfigureAwait(false);
				}
			}

			Log.Trace("Started {Context}", ExecutionContext);
		}

		public virtual async Task StopAsync()
		{
			ThrowIfClosed();

			lock (processors)
			{
				// If already stopped, exit quickly
				if (!IsRunning)
					return;

				// The flag is cleared before the processors stop, so a concurrent StopAsync exits
				// quickly instead of stopping them twice.
				IsRunning = false;
			}

			// Unsubscribe to events
			hubClient.ConnectionClosedAsync -= OnConnectionClosedAsync;

			Log.Trace("Stopping {Context}", ExecutionContext);

			if (processors != null)
			{
				// Stop the processors in reverse order
				foreach (var processor in processors.Reverse())
				{
					Log.Trace("Stopping {Processor}", processor.GetType().Name);
					await processor.StopAsync().ConfigureAwait(false);
				}
			}

			Log.Debug("Stopped {Context}", ExecutionContext);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// The closed client passed in is not used here. Subscribers to FailedAsync receive this
		/// processor instead.
		/// </summary>
		private Task OnConnectionClosedAsync(IHubClient connection)
		{
			Log.Info("Connection {Args} closed");
			return FailedAsync.SafeWhenInvokeAll(this);
		}

		#endregion

		#region Protected Properties

		protected bool IsClosed => hubClient == null;

		#endregion

		#region Protected Methods

		/// <summary>
		/// Guards StartAsync and StopAsync so that neither can use the hub client after CloseAsync
		/// has cleared it.
		/// </summary>
		protected void ThrowIfClosed()
		{
			if (IsClosed)
				throw new ObjectDisposedException("Hub is closed");
		}

		#endregion
	}
}
