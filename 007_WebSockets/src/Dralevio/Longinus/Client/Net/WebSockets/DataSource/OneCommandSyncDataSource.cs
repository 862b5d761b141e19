/*
 * Feeds one client command at a time into the data-source pipeline and blocks the caller until the
 * server answers, a failure is reported, the timeout passes or the token is cancelled.
 * AddCommandAsync takes the one-slot semaphore, stores the command and receiver address, resets
 * the event and raises HasData. The transport then reads Target, Address, TryGetData and
 * GetResultType, and reports back through DataProcessed, DataProcessingFailed or
 * DataSendingFailed. Each of those ends in completeCommand, which empties the slot and sets the
 * event; the caller then frees the semaphore for the next caller. A report for a command that is no
 * longer in the slot (its caller timed out or was cancelled) is dropped. Failures are kept in
 * c_exception and rethrown on the caller's side after the wait.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Client.Net.Components.Diagnostics;

namespace Dralevio.Longinus.Client.Net.WebSockets.DataSource
{
  /// <summary>
  /// JSON RPC + blocking single command processing guarantee
  /// </summary>
  public class OneCommandSyncDataSource : DataSourceBase< ClientCommandData, ClientCommandResult >, IBlockable
  {
    /// <summary>
    /// Starts unset. With inlining off, the waiting caller's continuation does not run
    /// synchronously inside completeCommand's Set call.
    /// </summary>
    private readonly AsyncManualResetEvent c_dataProcessedEvent = new AsyncManualResetEvent( false, allowInliningAwaiters: false );
    /// <summary>
    /// Count of one keeps a single command in flight; only AddCommandAsync releases it, after completeCommand.
    /// </summary>
    private readonly SemaphoreSlim c_oneCommandLock = new( 1 );
    private readonly TimeSpan c_executionTimeout;
    private k_CommandException? c_exception;
    private IWebSocketClientCommand? c_singleCommand;
    /// <summary>
    /// The command the transport last took; its answer may come after the caller gave up on it.
    /// </summary>
    private IWebSocketClientCommand? c_sentCommand;
    private readonly CancellationToken c_cancellationToken;
    private string       c_address;

    public OneCommandSyncDataSource( ILoggerFactory loggerFactory, TimeSpan executionTimeout, CancellationToken cancellationToken )
      : base( loggerFactory.Create( MonX.Diagnostics.IDs.Components.I_JsonRpcEndpoint ), "oneCommandSyncDateSource" )
    {
      Microsoft.Requires.NotNull( loggerFactory, nameof( loggerFactory ) );
      c_cancellationToken = cancellationToken;
      c_executionTimeout  = executionTimeout;
    }

    public async Task AddCommandAsync( IWebSocketClientCommand command, string receiverAddress )
    {
      Microsoft.Requires.NotNull( command, nameof( command ) );
      Log.Trace( "Trying to add command {command}", command );
      // The lock wait and the response wait each get the full timeout, so with a 30 s timeout a
      // caller can wait up to 60 s in all. Cancellation throws here without taking the lock.
      if( !await c_oneCommandLock.WaitAsync( c_executionTimeout, c_cancellationToken ) )
        throw new System.TimeoutException( "Timeout waiting for command lock" );
      // Holds because completeCommand empties the slot before the lock is released.
      Microsoft.Assumes.Null( c_singleCommand );
      c_singleCommand = command;
      c_address = receiverAddress;
      // The exception and the event are cleared before HasData is raised, so nothing left over
      // from the previous command is seen as this command's outcome.
      c_exception = null;
      c_dataProcessedEvent.Reset();
      UpdateHasData( HasData );
      try
      {
        Log.Trace( "Waiting server response {command}", command );
        // The response wait is bounded by both the timeout and the cancellation token.
        await ( c_dataProcessedEvent.WaitAsync().WithTimeout( c_executionTimeout ) ).WithCancellation( c_cancellationToken );
        Log.Trace( "Server response received {command}", command );
      }
      catch( TimeoutException )
      {
        Log.Info( "Timeout waiting for server response {command}", command );
        // The slot is emptied and the lock freed even on timeout, so later commands are not
        // blocked.
        completeCommand();
        c_oneCommandLock.Release();
        throw;
      }
      catch( Exception ex )
      {
        // Also reached on cancellation; the command is completed the same way before rethrowing.
        Log.Error( ex, "Exception registering command: {exception}. Command: {command}", ex.Message, command );
        completeCommand();
        c_oneCommandLock.Release();
        throw;
      }
      // Set by a callback before completeCommand signalled the event, so it is visible once the
      // wait returns.
      var exception = c_exception;
      c_oneCommandLock.Release();
      if( exception != null )
        throw exception;
    }

    #region IBlockable

    bool IBlockable.CanBeBlockedNow => false;

    #endregion

    public override bool HasData => c_singleCommand != null;

    public override string Target => c_singleCommand == null
      ? throw new System.InvalidOperationException( "Target is not set. Use HasData property." )
      : c_singleCommand.Name;

    public override string Address => c_address;

    /// <summary>
    /// Always returns true and may only be called while HasData holds.
    /// </summary>
    public override bool TryGetData( out ClientCommandData data )
    {
      Microsoft.Assumes.True( HasData, "TryGetData requires data" );
      c_sentCommand = c_singleCommand;
      data = c_singleCommand.GetData();
      return true;
    }

    /// <summary>
    /// A result may come in several parts; while the command reports it is not completed, the
    /// method returns early and the lock stays held. An exception from ProcessResult becomes a
    /// k_CommandException with code 1 and ends the command.
    /// </summary>
    public override void DataProcessed( ClientCommandResult resultData )
    {
      // An answer that comes after its command timed out or was cancelled belongs to no command in the slot.
      if( c_sentCommand != c_singleCommand ) return;
      try
      {
        c_singleCommand.ProcessResult( resultData );
        if( !c_singleCommand.IsCompleted ) return;
      }
      catch( Exception ex )
      {
        c_exception = new k_CommandException( c_singleCommand.Name, 1, ex.Message, false, ex );
      }
      completeCommand();
    }

    public override void DataProcessingFailed( Framework.Net.DataSources.TargetException ex )
    {
      Microsoft.Requires.NotNull( ex, nameof( ex ) );
      if( c_sentCommand != c_singleCommand ) return;
      // JSON-RPC errors report their JSON-RPC error code; other target errors report their own
      // Code.
      var errorCode = ex is Framework.JsonRpc.JsonRpcTargetException jex ? (int)jex.JsonRpcErrorCode : ex.Code;
      c_exception = new k_ServerCommandException( ex.TargetName, errorCode, ex.Message, default, false, ex );
      completeCommand();
    }

    public override void DataSendingFailed(Framework.Net.DataSources.SendingFailedException ex)
    {
      Microsoft.Requires.NotNull(ex, nameof(ex));
      if( c_sentCommand != c_singleCommand ) return;
      c_exception = new k_CommandException( ex.TargetName, 1, ex.Message, false, ex );
      completeCommand();
    }

    public override Type GetResultType()
    {
      Microsoft.Assumes.NotNull( c_sentCommand );
      return c_sentCommand.GetResultType();
    }

    public override void Close()
    {
      c_oneCommandLock.Dispose();
      base.Close();
    }

    /// <summary>
    /// Empties the slot and wakes the waiting caller, which then frees the semaphore. The slot is
    /// cleared and HasData updated before the event is set, so the woken caller sees an empty slot.
    /// </summary>
    private void completeCommand()
    {
      c_singleCommand = default;
      UpdateHasData( HasData );
      c_dataProcessedEvent.Set();
    }
  }
}
