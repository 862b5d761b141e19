using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using JsonRPC.Statistics;

namespace JsonRPC.Windows.NetPipes
{
    /// <summary>
    /// The server side of the named-pipe transport: accepts any number of clients on one pipe name.
    /// </summary>
    public class NetPipeServer : IMessageServerConnector
    {
        private readonly string pipeName;
        private readonly WellKnownPipeSecurities security;
        private readonly IClientConnectionAuthorizator authorizator;
        private readonly ConcurrentDictionary<string, NetPipeClientConnection> connections = new ConcurrentDictionary<string, NetPipeClientConnection>();
        private readonly object syncRoot = new object();
        private NamedPipeServerStream listeningStream;
        private Thread acceptThread;
        private volatile bool isRunning;

        public NetPipeServer(string name, WellKnownPipeSecurities security = WellKnownPipeSecurities.Normal, IClientConnectionAuthorizator authorizator = null)
        {
            Address = name ?? throw new ArgumentNullException(nameof(name));
            pipeName = NetPipeNames.BuildMessageNetPipeName(name);
            this.security = security;
            this.authorizator = authorizator;
        }

        public static MessageServer MessageServer(string name)
            => MessageServer(name, null, WellKnownPipeSecurities.Normal, null);

        public static MessageServer MessageServer(string name, IMessageHandler handler, WellKnownPipeSecurities security, IClientConnectionAuthorizator authorizator)
            => new MessageServer(new NetPipeServer(name, security, authorizator), handler);

        public ClientConnection[] Connections => connections.Values.ToArray<ClientConnection>();

        public IStatistics Statistics { get; set; }

        public string Address { get; }

        public event MessageServerConnectorClientConnectionMessageReceivedEventHandler ClientMessageReceived;
        public event MessageServerConnectorClientConnectionConnectedEventHandler ClientConnected;
        public event MessageServerConnectorClientConnectionDisconnectedEventHandler ClientDisconnected;
        public event MessageServerConnectorClientConnectionNotAuthorizedEventHandler ClientNotAuthorized;
        public event MessageServerConnectorClientConnectionErrorEventHandler ClientError;

        public void Start()
        {
            lock (syncRoot)
            {
                if (isRunning)
                    return;

                isRunning = true;
                listeningStream = CreateStream(); // the pipe exists once Start returns
                acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "NetPipeServer " + Address };
                acceptThread.Start();
            }
        }

        public void Stop()
        {
            lock (syncRoot)
            {
                isRunning = false;
                listeningStream?.Dispose();
                listeningStream = null;
            }

            foreach (var connection in connections.Values)
                connection.Disconnect();
        }

        public void Dispose() => Stop();

        private void AcceptLoop()
        {
            while (isRunning)
            {
                NamedPipeServerStream stream;
                try
                {
                    lock (syncRoot)
                    {
                        if (!isRunning)
                            return;
                        stream = listeningStream ?? (listeningStream = CreateStream());
                    }

                    stream.WaitForConnection();

                    lock (syncRoot)
                    {
                        listeningStream = null;
                        if (!isRunning)
                        {
                            stream.Dispose();
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    lock (syncRoot)
                        listeningStream = null;
                    if (isRunning)
                    {
                        ClientError?.Invoke(this, null, ex);
                        Thread.Sleep(100);
                    }
                    continue;
                }

                Accept(new NetPipeClientConnection(this, stream));
            }
        }

        private NamedPipeServerStream CreateStream()
        {
            // Byte mode: message mode exists on Windows only; NetPipeFrames marks where each message ends.
            // Pipes without access control lists (Mono on Linux) keep the system's default access: there the constructor with a
            // PipeSecurity throws after taking a share of the listening socket, which then outlives Stop and takes new clients.
            if (security == WellKnownPipeSecurities.World && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var pipeSecurity = new PipeSecurity();
                pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    PipeAccessRights.ReadWrite, AccessControlType.Allow));

                return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, pipeSecurity);
            }

            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        private void Accept(NetPipeClientConnection connection)
        {
            if (authorizator != null && !IsAuthorized(connection))
            {
                connection.Disconnect();
                return;
            }

            connections[connection.Id] = connection;
            connection.MessageReceived += Connection_MessageReceived;
            connection.Disconnected += Connection_Disconnected;
            ClientConnected?.Invoke(this, connection);
            connection.StartReading();
        }

        private bool IsAuthorized(NetPipeClientConnection connection)
        {
            if (connection.ProcessIdError != 0)
            {
                authorizator.UnableToRetrieveClientProcessId(connection.ProcessIdError);
                return false;
            }

            bool isAuthorized;
            try
            {
                isAuthorized = authorizator.IsAuthorized((uint)connection.ProcessId);
            }
            catch (Exception ex)
            {
                ClientError?.Invoke(this, connection, ex);
                isAuthorized = false;
            }

            if (!isAuthorized)
                ClientNotAuthorized?.Invoke(this, connection, authorizator);

            return isAuthorized;
        }

        private void Connection_MessageReceived(ClientConnection sender, string message)
        {
            Statistics?.AddReceivedEntry(sender.Id, message);

            try
            {
                ClientMessageReceived?.Invoke(this, sender, message);
            }
            catch (Exception ex)
            {
                ClientError?.Invoke(this, sender, ex);
            }
        }

        private void Connection_Disconnected(ClientConnection connection)
        {
            connections.TryRemove(connection.Id, out _);
            ClientDisconnected?.Invoke(this, connection);
        }

        private class NetPipeClientConnection : ClientConnection, IClientConnectionProcessIdProvider
        {
            private readonly NetPipeServer server;
            private readonly NamedPipeServerStream stream;
            private readonly object writeLock = new object();
            private int isDisconnected;

            public NetPipeClientConnection(NetPipeServer server, NamedPipeServerStream stream)
            {
                this.server = server;
                this.stream = stream;
                Id = Guid.NewGuid().ToString();
                ProcessIdError = NativeMethods.GetClientProcessId(stream, out var processId);
                ProcessId = (int)processId;
            }

            public override bool IsDisconnected => isDisconnected != 0;

            public override string Id { get; }

            public int ProcessId { get; }

            /// <summary>The Windows error of reading <see cref="ProcessId"/>, 0 when it was read.</summary>
            public int ProcessIdError { get; }

            public override event ClientConnectionDisconnectedEventHandler Disconnected;

            public override event ClientConnectionMessageReceivedEventHandler MessageReceived;

            public void StartReading()
            {
                new Thread(ReadLoop) { IsBackground = true, Name = "NetPipeServer connection " + Id }.Start();
            }

            public override void Send(string message)
            {
                try
                {
                    lock (writeLock)
                        NetPipeFrames.Write(stream, message);
                    server.Statistics?.AddSentEntry(Id, message);
                }
                catch (Exception ex) when (ex is System.IO.IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    Disconnect();
                    throw new Exceptions.NotConnectedException($"Client '{this}' is disconnected: {ex.Message}");
                }
            }

            public void Disconnect()
            {
                if (Interlocked.Exchange(ref isDisconnected, 1) != 0)
                    return;

                stream.Dispose();
                Disconnected?.Invoke(this);
            }

            private void ReadLoop()
            {
                try
                {
                    string message;
                    while ((message = NetPipeFrames.Read(stream)) != null)
                        MessageReceived?.Invoke(this, message);
                }
                catch (Exception)
                {
                    // the pipe broke or was closed: the client is gone
                }

                Disconnect();
            }
        }
    }
}
