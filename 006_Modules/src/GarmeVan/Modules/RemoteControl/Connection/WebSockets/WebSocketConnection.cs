/*
 * Keeps a SignalR hub connection open to a remote-control service, turning incoming "Receive"
 * strings into messages and forwarding outgoing calls. The constructor starts an asynchronous
 * setup that fetches registration data and builds the hub connection. StartAsync waits for that
 * setup, then retries connecting until it succeeds or the object is disposed. When the hub closes,
 * the same retry loop runs again. A connected flag, guarded by a shared lock, decides whether Send
 * forwards anything and whether ConnectionLost fires.
 */
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using JsonRPC;
using Microsoft.AspNetCore.SignalR.Client;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.Modules.RemoteControl.Messages;

namespace GarmeVan.Modules.RemoteControl.Connection.WebSockets
{
    public class WebSocketConnection : IConnection
    {
        /// <summary>
        /// Guards building the hub connection and every read or write of the connected flag in
        /// Send, on close and on open.
        /// </summary>
        private readonly object _syncObject = new object();

        private readonly ILogger _logger;
        private readonly MessageFactory _messageFactory;
        private readonly string _serviceUrl;

        private HubConnection _connection;
        private bool _isConnected;
        private bool _isDisposed;

        /// <summary>
        /// Setup task started by the constructor; StartAsync and Dispose wait for it before
        /// touching the hub connection, which is null until it completes.
        /// </summary>
        private readonly Task _initialization;

        public event ConnectionFailedEventHandler ConnectingFailed;
        public event ConnectionLostEventHandler ConnectionLost;
        public event ConnectionOpenEventHandler ConnectionOpen;
        public event MessageReceivedEventHandler MessageReceived;

        public WebSocketConnection(string webSocketUrl, ILogger logger, MessageFactory messageFactory, RemoteControlConfig remoteControlConfig, ISiteRemote siteRemote)
        {
            _serviceUrl = webSocketUrl;
            _logger = logger;
            _messageFactory = messageFactory;

            // Not awaited here, so construction returns at once; a failure surfaces only when
            // StartAsync or Dispose awaits this task.
            _initialization = InitializeAsync(siteRemote, remoteControlConfig);
        }

        public void Dispose()
        {
            // Set first, so a retry loop that is running stops at its next check instead of
            // reconnecting.
            _isDisposed = true;

            try
            {
                // Blocks until setup finishes so the hub connection exists before it is disposed;
                // the surrounding catch swallows any failure from setup or disposal.
                _initialization.ConfigureAwait(false).GetAwaiter().GetResult();
                _connection.DisposeAsync();
            }
            catch
            {
                // To prevent errors.
            }
        }

        /// <summary>
        /// Silently drops the call while disconnected; otherwise forwards up to ten arguments as
        /// separate hub arguments. For example, three args take the case 3 branch, and eleven throw
        /// NotSupportedException.
        /// </summary>
        public void Send(string methodName, params object[] args)
        {
            lock (_syncObject)
            {
                if (!_isConnected)
                {
                    return;
                }

                switch (args.Length)
                {
                    case 0:
                        _connection.SendAsync(methodName);
                        break;
                    case 1:
                        _connection.SendAsync(methodName, (object)args[0]);
                        break;
                    case 2:
                        _connection.SendAsync(methodName, args[0], args[1]);
                        break;
                    case 3:
                        _connection.SendAsync(methodName, args[0], args[1], args[2]);
                        break;
                    case 4:
                        _connection.SendAsync(methodName, args[0], args[1], args[2], args[3]);
                        break;
                    case 5:
                        _connection.SendAsync(methodName, args[0], args[1], args[2], args[3], args[4]);
                        break;
                    case 6:
                        _connection.SendAsync(methodName, args[0], args[1], args[2], args[3], args[4], args[5]);
                        break;
                    case 7:
                        _connection.SendAsync(methodName, args[0], args[1], args[2], args[3], args[4], args[5], args[6]);
                        break;
                    case 8:
                        _connection.SendAsync(methodName, args[0], args[1], args[2], args[3], args[4], args[5], args[6], args[7]);
                        break;
                    case 9:
                        _connection.SendAsync(methodName, args[0], args[1], args[2], args[3], args[4], args[5], args[6], args[7], args[8]);
                        break;
                    case 10:
                        _connection.SendAsync(methodName, args[0], args[1], args[2], args[3], args[4], args[5], args[6], args[7], args[8], args[9]);
                        break;
                    default:
                        throw new NotSupportedException($"Unsupported number of arguments: {args.Length}.");
                }
            }
        }

        private async Task InitializeAsync(ISiteRemote siteRemote, RemoteControlConfig remoteControlConfig)
        {
            var registration = await siteRemote.GetRegistrationDataAsync();

            // Accepts any certificate; it is attached below only when the registration data turns
            // certificate validation off.
            Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool> validateServerCertificate = (request, certificate, chain, errors) => true;

            lock (_syncObject)
            {
                // The access token from configuration is appended as a query-string parameter to
                // the service URL.
                _connection = new HubConnectionBuilder().WithUrl($"{_serviceUrl}?access_token={remoteControlConfig.Connection.AccessToken}",
                    o =>
                    {
                        if (!registration.ValidateServerCertificate)
                        {
                            o.HttpMessageHandlerFactory = (f) =>
                            {
                                if (f is HttpClientHandler handler)
                                {
                                    handler.ServerCertificateCustomValidationCallback += validateServerCertificate;
                                }

                                return f;
                            };
                        }
                    })
                    .Build();

                _connection.Closed += OnHubConnectionClosed;
                // Every hub invocation named "Receive" with one string argument is routed to
                // OnMessageReceived.
                _connection.On<string>("Receive", OnMessageReceived);
            }
        }

        public async Task StartAsync()
        {
            await _initialization;
            _logger.Debug($"Start hub connection: {_serviceUrl}");
            await InitializeConnectionAsync();
        }

        private async Task InitializeConnectionAsync()
        {
            // Exits once a start succeeds or the object is disposed; each failed attempt raises
            // ConnectingFailed with the exception and then retries.
            while (!_isConnected && !_isDisposed)
            {
                try
                {
                    await _connection.StartAsync();
                    _isConnected = true;
                }
                catch (Exception exception)
                {
                    if (_isDisposed)
                    {
                        return;
                    }

                    ConnectingFailed?.Invoke(exception);
                    // Next(0, 5) yields 0 to 4, so the pause before retrying is 0, 1, 2, 3 or 4
                    // seconds.
                    await Task.Delay(new Random().Next(0, 5) * 1000);
                }

                if (!_isConnected && !_isDisposed)
                {
                    continue;
                }

                if (_isConnected && !_isDisposed)
                {
                    // Raises ConnectionOpen once per successful start; the loop then ends because
                    // the flag is now set.
                    OnConnectionOpen();
                }
            }
        }

        private async Task OnHubConnectionClosed(Exception exception)
        {
            lock (_syncObject)
            {
                // ConnectionLost fires only if the connection had been open, so a close during a
                // failed start does not report a loss.
                if (_isConnected)
                {
                    ConnectionLost?.Invoke();
                }

                _isConnected = false;
            }

            _logger.Debug($"Hub connection lost: {exception?.Message ?? "-"}");
            _logger.Debug($"Reconnect...");

            // Reuses the start loop, so reconnecting follows the same retry and delay rules as the
            // first start.
            await InitializeConnectionAsync();
        }

        private void OnMessageReceived(string message)
        {
            // Null or empty payloads are dropped without logging.
            if (string.IsNullOrEmpty(message))
                return;

            // Factory failures and null results are only logged, so no exception escapes back into
            // the hub's receive handler.
            try
            {
                var messageRPC = _messageFactory.Create(message);
                if (messageRPC == null)
                {
                    _logger.Error($"Cannot create message from {message}.");
                }
                else
                {
                    MessageReceived?.Invoke(messageRPC);    
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Cannot deserialize message object {message}. {e.Message}");
            }
        }

        private void OnConnectionOpen()
        {
            // Handlers of ConnectionOpen run while the lock is held, so a handler that calls Send
            // on another thread waits until they return.
            lock (_syncObject)
            {
                _isConnected = true;
                _logger.Debug("Connection ready.");
                ConnectionOpen?.Invoke();
            }
        }
    }
}
