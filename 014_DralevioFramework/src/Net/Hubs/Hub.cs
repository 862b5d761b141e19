/*
 * Accepts hub connections from a connection server, wraps each in a client processor, tracks it
 * while it runs, and tears it down when it fails or the hub stops. Connections from the server,
 * and those raised by subscribed child hubs, first pass a duplicate-client check.
 * ConnectionMachineCreatedAsync then registers the processor and starts it. ProcessFailureAsync is
 * the shared teardown used by failure reports, shutdown, duplicate handling and setup errors.
 * connectedClients is guarded by a lock on itself, and client2Processor maps client ids to
 * processors.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft;

using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Security;
using Dralevio.Framework.Processing;

#endregion

namespace Dralevio.Framework.Net.Hubs
  {
  public class Hub : AsyncProcessorBase, Framework.Processing.IProcessor
    {
    /// <summary>
    /// All three dependencies are required, and the logger is named after the hub.
    /// </summary>
    public Hub(IConnectionServer<IHubConnection> connectionServer, IHubClientProcessorFactory<IHubClient> machineProcessorFactory, IHubClientFactory clientFactory) : base(LoggerFactory.Default.Create(nameof(Hub)))
      {
      Microsoft.Requires.NotNull(machineProcessorFactory, nameof(machineProcessorFactory));
      Microsoft.Requires.NotNull(connectionServer, nameof(connectionServer));
      Microsoft.Requires.NotNull(clientFactory, nameof(clientFactory));

      this.clientFactory = clientFactory;
      this.machineProcessorFactory = machineProcessorFactory;
      this.connectionServer = connectionServer;
      }

    #region Interface: IProcessor

    /// <summary>
    /// Explicit IProcessor members start and stop without cancellation.
    /// </summary>
    Task IProcessor.StartAsync()
      {
      return StartAsync(CancellationToken.None);
      }

    Task IProcessor.StopAsync()
      {
      return StopAsync(CancellationToken.None);
      }

    protected async override Task OnStartAsync(CancellationToken cancellationToken)
      {
      Log.Info($"Server Starting...");

      // Subscribing before the server starts means connections accepted right after start are
      // handled.
      connectionServer.ConnectionAcceptedAsync += ConnectionAcceptedAsync;

      await connectionServer.StartAsync(cancellationToken).ConfigureAwait(false);

      Log.Info($"Server Started.");
      }

    protected async override Task OnStopAsync(CancellationToken cancellationToken)
      {
      Log.Info($"Server Stopping...");

      // Unsubscribing first keeps new connections from joining the set while it is being drained.
      connectionServer.ConnectionAcceptedAsync -= ConnectionAcceptedAsync;

      var clients = new List<IHubClientProcessor<IHubClient>>(100);

      // We are copying the clients to a list to avoid a lock in FailedAsync and additional locking since we would need to do it async lock for each close.

      do {
        // Each pass tears down up to 100 clients not already shutting down, outside the lock, and
        // repeats until a pass finds none. For example, 250 clients take passes of 100, 100 and
        // 50, then an empty pass ends the loop.
        clients.Clear();

        // This is a low lock at this level. It is taking only 100 clients or less at the cost of a pause on Failure or close.
        lock (connectedClients)
          clients.AddRange(connectedClients.Where(e => !e.IsShuttingDown).Take(100));

        if (clients.Any())
          await Task.WhenAll(clients.Select(ProcessFailureAsync)).ConfigureAwait(false);
        }
      while (clients.Any());

      // The server is stopped only after every client has been torn down.
      await connectionServer.StopAsync(cancellationToken).ConfigureAwait(false);

      // Clears entries left behind, such as processors already shutting down when the drain began.
      lock (connectedClients)
        connectedClients.Clear();

      client2Processor.Clear();

      Log.Info($"Server Stopped.");
      }

    protected async override ValueTask DisposeAsyncCore()
      {
      await base.DisposeAsyncCore().ConfigureAwait(false);
      // The server is disposed after the base cleanup and the field is then nulled.
      DisposableExtensions.SafeDispose(connectionServer);
      connectionServer = null;
      }

    #endregion

    /// <summary>
    /// These events only forward to the private delegate fields declared at the end of the class.
    /// </summary>
    public event Action<IHubClientProcessor<IHubClient>> ConnectionCreated
      {
      add { machineProcessorCreated += value; }
      remove { machineProcessorCreated -= value; }
      }

    public event Action<IHubClientProcessor<IHubClient>> ConnectionClosed
      {
      add { machineProcessorClosed += value; }
      remove { machineProcessorClosed -= value; }
      }

    public event Action<ISecurityContext> ClientConnecting
      {
      add { clientConnecting += value; }
      remove { clientConnecting -= value; }
      }

    public event Action<ISecurityContext> ClientDisconnecting
      {
      add { clientDisconnecting += value; }
      remove { clientDisconnecting -= value; }
      }

    private Task ConnectionAcceptedAsync(ConnectionAcceptedEventArgs<IHubConnection> connectionArgs)
      {
      // Builds a hub client from the raw connection and its context, then follows the shared
      // accept path.
      var machine = clientFactory.Create(connectionArgs.Connection, connectionArgs.Context);

      return ConnectionAcceptedAsync(machine, connectionArgs.Context);
      }

    /// <summary>
    /// Handler for a processor's FailedAsync event, subscribed in ConnectionMachineCreatedAsync.
    /// </summary>
    private Task FailedAsync(IHubClientProcessor<IHubClient> machine)
      {
      return ProcessFailureAsync(machine);
      }

    private async Task ProcessFailureAsync(IHubClientProcessor<IHubClient> machine)
      {
      // The processor's text is captured before teardown so every log line in this run uses the
      // same value.
      var machineInfo = $"{machine}";

      Log.Debug($"{machineInfo} FAILED: starting shutdown sequence.", machineInfo);

      var securityContext = machine.ExecutionContext;
      var remainingConnections = 0;

      try
        {
        // Locking on the processor makes the IsShuttingDown check and the shutdown preparation one
        // step, so a second caller that sees the flag set returns early.
        lock (machine)
          {
          if (machine.IsShuttingDown)
            return;

          // Detaching here keeps later failure reports from re-entering teardown through
          // FailedAsync.
          machine.FailedAsync -= FailedAsync;
          machine.PrepareToShutDown();
          }

        if (machine is IChildHub<IHubClient> hub)
          UnsubscribeFromChildHub(hub);

        // Now stop the processor.
        try { await machine.StopAsync().ConfigureAwait(false); } catch (Exception ex) { Log.Warn(ex, $"Failed while calling StopAsync. MESSAGE: '{ex.Message}'."); }

        // If the processor is no longer in the set, another caller has already removed it.
        // Returning here skips the events and CloseAsync, and remainingConnections stays 0.
        lock (connectedClients)
          {
          if (!connectedClients.Remove(machine))
            return;

          remainingConnections = connectedClients.Count;
          }

        Log.Info($"REMOVED {machine} from container.");

        clientDisconnecting.SafeInvoke(machine.ExecutionContext, Log);

        Log.Info($"Server: firing machine post failed event. {machineInfo}");

        var identifable = securityContext as IIdentifable;

        // Removing a key/value pair only removes the entry when the id still maps to this
        // processor. A newer processor registered under the same id is left in place.
        if (identifable != null)
          client2Processor.Remove(new KeyValuePair<int, IHubClientProcessor<IHubClient>>(identifable.ClientId, machine));

        machineProcessorClosed.SafeInvoke(machine);

        await machine.CloseAsync().ConfigureAwait(false);

        Log.Info($"FTS machine failed cycle complete. {machineInfo}");
        }
      catch (Exception ex)
        {
        // Catches any failure after the shutdown guard, CloseAsync included, so teardown never
        // throws to its callers.
        Log.Warn(ex, "Failed while calling CloseAsync. MESSAGE: '{0}'. Client: {1}", ex.Message, securityContext);
        }
      finally
        {
        Log.Debug($"{machineInfo} : exiting {nameof(ProcessFailureAsync)}. Connected clients: {remainingConnections}.");
        }
      }

    /// <summary>
    /// Maps client id to its live processor, and is used to detect a client connecting twice.
    /// </summary>
    protected readonly IDictionary<int, IHubClientProcessor<IHubClient>> client2Processor = new System.Collections.Concurrent.ConcurrentDictionary<int, IHubClientProcessor<IHubClient>>();

    /// <summary>
    /// Returns false when the id is already registered, after running teardown on the existing
    /// processor. For example, if client 7 reconnects while its old processor is registered, the
    /// old one is torn down and the new connection is still rejected. A later retry succeeds once
    /// the entry is gone.
    /// </summary>
    private async Task<bool> ValidateAsync(IIdentifable identifable)
      {
      if (client2Processor.TryGetValue(identifable.ClientId, out var existing))
        {
        var connectionInfo = existing.ToString();

        Log.Info($"Client already exists in pool. Identifier: {connectionInfo}. Attempting to failing existing connection if it has failed.");

        await ProcessFailureAsync(existing).ConfigureAwait(false);

        Log.Info($"Client Shutdown sequence completed. {connectionInfo}");

        return false;
        }

      return true;
      }

    private async Task ConnectionAcceptedAsync(IHubClient connection, ISecurityContext executionContext )
      {
      Log.Debug($"{nameof(ConnectionAcceptedAsync)} Enter. ");

      // Contexts that are not IIdentifable skip duplicate validation.
      if (executionContext is IIdentifable identifable)
        {
        Log.Info($"Validating Connection from Client: {identifable}.");

        if (!await ValidateAsync(identifable).ConfigureAwait(false))
          {
          // The connection was either a duplicate or failed so close it.
          Log.Info($"Hub: closing down connection failed validation. {executionContext}.");
          await connection.CloseAsync().ConfigureAwait(false);

          Log.Info($"Hub: closed connection failed validation. {executionContext}.");

          return;
          }
        }

      // Subscribers hear of the client before its processor exists.
      clientConnecting?.SafeInvoke(executionContext);

      IHubClientProcessor<IHubClient> machine = null;

      try
        {
        // The factory and the registration steps can both throw. machine stays null only if the
        // factory threw.
        machine = machineProcessorFactory.Create(connection, executionContext);

        await ConnectionMachineCreatedAsync(machine, executionContext).ConfigureAwait(false);

        Log.Info($"Server: adding machine to pool. {executionContext}");
        }
      catch (Exception exception)
        {
        Log.Warn(exception, $"Server: Encountered fatal error while configuring connection. {executionContext}. Message: {exception.Message}.");

        // Close the connection - it may or may not be open.
        await connection.CloseAsync().ConfigureAwait(false);

        Log.Warn($"Server: Closed failed connection: {executionContext}.");

        // A non-null machine may already be in connectedClients and client2Processor, so it goes
        // through full teardown.
        if (machine != null)
          await ProcessFailureAsync(machine).ConfigureAwait(false);
        }

      Log.Debug($"{nameof(ConnectionAcceptedAsync)} Exit. ");
      }

    /// <summary>
    /// The order is: the creation event, the failure subscription, the child-hub subscription,
    /// registration, and finally start. A failure reported during start therefore finds the
    /// processor registered.
    /// </summary>
    private Task ConnectionMachineCreatedAsync(IHubClientProcessor<IHubClient> machine, ISecurityContext securityContext)
      {
      Requires.NotNull(client2Processor, nameof(client2Processor));

      machineProcessorCreated.SafeInvoke(machine, Log);

      machine.FailedAsync += FailedAsync;

      if (machine is IChildHub<IHubClient> hub)
        SubscribeToChildHub(hub);

      lock (connectedClients)
        connectedClients.Add(machine);

      // IDictionary.Add throws if the id is already present. The caller's catch then closes the
      // connection and tears down this processor.
      if (securityContext is IIdentifable identifable)
        client2Processor.Add(identifable.ClientId, machine);

      return machine.StartAsync();
      }

    /// <summary>
    /// Connections raised by a child hub are routed into ConnectingAsync.
    /// </summary>
    private void SubscribeToChildHub(IChildHub<IHubClient> child) => child.ClientConnectingAsync += ConnectingAsync;

    private void UnsubscribeFromChildHub(IChildHub<IHubClient> child) => child.ClientConnectingAsync -= ConnectingAsync;

    /// <summary>
    /// Follows the same steps as the server accept path, except that the processor comes from the
    /// child hub and a null context is rejected.
    /// </summary>
    private async Task ConnectingAsync(IChildHub<IHubClient> child, IHubClient client, ISecurityContext securityContext)
      {
      Requires.NotNull(child, nameof(child));
      Requires.NotNull(securityContext, nameof(securityContext));

      Log.Debug($"{nameof(child.ClientConnectingAsync)} Enter. ");

      if (securityContext is IIdentifable identifable)
        {
        Log.Info($"{nameof(child.ClientConnectingAsync)} : Validating Connection from Client: {identifable}.");

        if (!await ValidateAsync(identifable).ConfigureAwait(false))
          {
          // The connection was either a duplicate or failed so close it.
          Log.Info($"{nameof(child.ClientConnectingAsync)} : closing down connection failed validation. {securityContext}.");
          // A rejected duplicate is closed directly, because no processor was created for it.
          await client.CloseAsync().ConfigureAwait(false);

          Log.Info($"{nameof(child.ClientConnectingAsync)} : closed connection failed validation. {securityContext}.");

          return;
          }
        }

      clientConnecting?.SafeInvoke(securityContext);

      IHubClientProcessor<IHubClient> machine = null;

      try
        {
        machine = child.CreateProcessor(client, securityContext);

        await ConnectionMachineCreatedAsync(machine, securityContext).ConfigureAwait(false);

        Log.Info($"Server: adding machine to pool. {securityContext}");
        }
      catch (Exception exception)
        {
        Log.Warn(exception, $"{nameof(child.ClientConnectingAsync)} : Encountered fatal error while configuring connection. {securityContext}. Message: {exception.Message}.");

        // Close the connection - it may or may not be open.
        await client.CloseAsync().ConfigureAwait(false);

        // As in the server path, a created processor is torn down so it does not stay registered.
        if (machine != null)
          await ProcessFailureAsync(machine).ConfigureAwait(false);
        }

      Log.Debug($"{nameof(child.ClientConnectingAsync)} Exit.");
      }

    /// <summary>
    /// Not readonly, because disposal sets it to null.
    /// </summary>
    private IConnectionServer<IHubConnection> connectionServer;
    private readonly IHubClientProcessorFactory<IHubClient> machineProcessorFactory;
    private readonly IHubClientFactory clientFactory;

    private Action<IHubClientProcessor<IHubClient>> machineProcessorCreated;
    private Action<IHubClientProcessor<IHubClient>> machineProcessorClosed;
    private Action<ISecurityContext> clientConnecting;
    private Action<ISecurityContext> clientDisconnecting;
    /// <summary>
    /// Every access locks this set itself. Teardown reads it in batches so that per-client work
    /// runs outside the lock.
    /// </summary>
    private readonly HashSet<IHubClientProcessor<IHubClient>> connectedClients = new HashSet<IHubClientProcessor<IHubClient>>();
    }
  }
