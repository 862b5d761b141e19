/*
 * Wraps a ClientSession and a set of command data sources into one connection that sends commands.
 * The constructor registers each data source with the session's registry and gives the session a
 * reference back to this object. StartAsync then starts the session and waits for it to connect.
 * SendCommandAsync accepts only IWebSocketClientCommand and hands it to the command data source,
 * turning other failures into k_CommandException. A failure that marks the connection invalid
 * disposes it. Disposal detaches from the session and disposes it and every registered source,
 * after which members that call StopIfDisposed throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dralevio.Framework;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.DataSources;
using Microsoft;
using Microsoft.VisualStudio.Threading;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.DataSource;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;

namespace Dralevio.Longinus.Client.Net.WebSockets
{
   public class k_ClientConnection : IClientCommandSender, IDisposableAsync
   {
      private readonly ILogger m_logger;
      private readonly OneCommandSyncDataSource m_commandsDataSource;
      private ClientSession? m_session;
      private readonly IClientCommandFactory m_commandFactory;
      /// <summary>
      /// Holds the command data source first, then any extra sources; every entry is registered
      /// with the session and disposed with it.
      /// </summary>
      private readonly List<IDataSource<ClientCommandData, ClientCommandResult>> m_disposableDataSources = new List<IDataSource<ClientCommandData, ClientCommandResult>>(10);
      private IClientConnectionContext? m_context;
      private bool m_disposed;

      internal k_ClientConnection(ILoggerFactory loggerFactory, OneCommandSyncDataSource commandDataSource, ClientSession session,
         IClientCommandFactory commandFactory, IEnumerable<IDataSource<ClientCommandData, ClientCommandResult>>? commandDataSourceFactory)
      {
         Requires.NotNull(session, nameof(session));
         Requires.NotNull(commandDataSource, nameof(commandDataSource));
         Requires.NotNull(loggerFactory, nameof(loggerFactory));

         m_session = session;
         Context_Set(new k_ClientConnectionContext());
         m_commandFactory = commandFactory;
         m_commandsDataSource = commandDataSource;
         // Adding the command source here includes it in the registration loop below and in
         // disposal.
         m_disposableDataSources.Add(m_commandsDataSource);

         if (commandDataSourceFactory is not null)
            m_disposableDataSources.AddRange(commandDataSourceFactory);

         // Let Session subscribe to the command data
         foreach (var dataSource in m_disposableDataSources)
            m_session.GetDataSourceRegistry().Register(dataSource);

         // This back-reference is cleared in DisposeCoreAsync before the session is disposed.
         m_session.SetConnection(this);

         m_logger = loggerFactory.Create(nameof(k_ClientConnection));
         m_logger.Info("Connection instance created");
      }

      internal ClientSession GetSession()
      {
         StopIfDisposed();
         return m_session!;
      }

      internal async Task StartAsync()
      {
         StopIfDisposed();
         await m_session!.StartAsync();
         // Starting alone is not treated as success: this waits up to 25 seconds for the session's
         // connection before logging.
         await m_session!.WaitForConnectionAsync(TimeSpan.FromSeconds(25));
         m_logger.Info("Connection succesfully initialized");
      }

      /// <summary>
      /// Only starts the session, without the connection wait that StartAsync performs.
      /// </summary>
      internal Task ConnectAsync()
      {
         StopIfDisposed();
         return m_session!.StartAsync();
      }

      public IClientCommandFactory CommandFactory => m_commandFactory;

      public IClientConnectionContext Context => m_context!;

      private void Context_Set(IClientConnectionContext connectionContext)
      {
         m_context = connectionContext;
      }

      public async Task SendCommandAsync(IClientCommand command, string? receiverAddress)
      {
         Requires.NotNull(command, nameof(command));
         StopIfDisposed();

         if (command is not IWebSocketClientCommand clientCommand)
            throw new ArgumentException("[Longinus.ConnectionException.CommandNotSupported] The requested command type is not supported");

         try
         {
            await m_commandsDataSource.AddCommandAsync(clientCommand, receiverAddress);
            m_logger.Info("Processed command {Command}", clientCommand);
         }
         catch (k_ServerCommandException)
         {
            // Server command exceptions pass through unchanged, skipping the wrapping and
            // invalidation check below.
            throw;
         }
         catch (Exception e)
         {
            // Any other failure ends up as a k_CommandException: an existing one is reused, and
            // anything else is wrapped with code 11001, keeping the original message and inner
            // exception.
            var exception = e as k_CommandException;

            if (exception == null)
               exception = new k_CommandException(clientCommand.Name, 11001, e.Message, false, e);

            // Only an exception reporting an invalid connection is marked invalid and triggers
            // disposal before it is rethrown, so later calls on this connection throw
            // ObjectDisposedException.
            if (exception.IsConnectionInvalid || (e as k_CommandException) is {IsConnectionInvalid: true })
            {
               exception.InvalidateConnection();
               await DisposeCoreAsync();
            }

            throw exception;
         }
      }

      private void StopIfDisposed()
      {
         if (m_disposed)
            throw new ObjectDisposedException("Connection");
      }

      private async Task DisposeCoreAsync()
      {
         // The flag is set before any await, so calls arriving during the teardown are rejected.
         // The null check below makes a repeated dispose skip the teardown.
         m_disposed = true;

         if (m_session is not null)
         {
            // We don't need anymore
            m_session.SetConnection(null);
            await m_session.DisposeAsync();
            m_session = null;

            foreach (var dataSource in m_disposableDataSources)
               dataSource.Dispose();

            m_logger.Info("Session for connection instance successfully closed");
         }
      }

      /// <summary>
      /// Does not call StopIfDisposed, so disposing twice only logs and sets the flag again.
      /// </summary>
      public Task DisposeAsync()
      {
         m_logger.Info("Disposing Connection");
         return DisposeCoreAsync();
      }
   }
}
