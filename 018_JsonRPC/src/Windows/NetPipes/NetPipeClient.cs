using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JsonRPC.Windows.NetPipes
{
    /// <summary>
    /// The client side of the named-pipe transport.
    /// </summary>
    public class NetPipeClient : IMessageClientConnector
    {
        private readonly string pipeName;
        private readonly object syncRoot = new object();
        private readonly object writeLock = new object();
        private NamedPipeClientStream stream;
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private volatile bool isStarted;

        public NetPipeClient(string address, string name)
        {
            Address = address ?? throw new ArgumentNullException(nameof(address));
            Name = name;
            pipeName = NetPipeNames.BuildMessageNetPipeName(address);
        }

        public static MessageClient MessageClient(string pipeName, string clientName)
            => new MessageClient(new NetPipeClient(pipeName, clientName));

        public bool IsStarted => isStarted;

        /// <summary>Cancelled when the connection is lost.</summary>
        public CancellationToken CancellationToken => cancellationTokenSource.Token;

        public bool ServerExists
        {
            get
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    try
                    {
                        return Directory.GetFiles(@"\\.\pipe\").Contains(@"\\.\pipe\" + pipeName, StringComparer.OrdinalIgnoreCase);
                    }
                    catch (ArgumentException)
                    {
                        return true; // some pipe name is no valid path: let connecting decide
                    }
                }

                // elsewhere a pipe is a socket file in the temporary folder
                return File.Exists(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName));
            }
        }

        public string Address { get; }

        public string Name { get; }

        public event MessageClientConnectorMessageReceivedEventHandler MessageReceived;
        public event MessageClientConnectorHasConnectedEventHandler Connected;
        public event MessageClientConnectorHasDisconnectedEventHandler Disconnected;
        public event MessageClientConnectorErrorEventHandler Error;

        public bool Start(int timeOutInMilliseconds, bool failEarlyWhenNoServerExists)
            => Start(TimeSpan.FromMilliseconds(timeOutInMilliseconds), failEarlyWhenNoServerExists);

        public bool Start(TimeSpan timeout, bool failEarlyWhenNoServerExists)
            => Start(new MessageClientStartOptions { Timeout = timeout, FailEarlyWhenNoServerExists = failEarlyWhenNoServerExists });

        public bool Start(MessageClientStartOptions startOptions = null)
        {
            startOptions = startOptions ?? new MessageClientStartOptions();

            lock (syncRoot)
            {
                if (isStarted)
                    return true;

                if (startOptions.FailEarlyWhenNoServerExists && !ServerExists)
                    return false;

                var newStream = new NamedPipeClientStream(NetPipeNames.LocalServer, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                try
                {
                    var timeout = startOptions.Timeout.HasValue ? (int)Math.Min(int.MaxValue, startOptions.Timeout.Value.TotalMilliseconds) : Timeout.Infinite;
                    newStream.ConnectAsync(timeout, startOptions.CancellationToken).GetAwaiter().GetResult();
                }
                catch (Exception ex) when (ex is TimeoutException || ex is IOException)
                {
                    newStream.Dispose();
                    return false;
                }
                catch
                {
                    newStream.Dispose();
                    throw;
                }

                stream = newStream;
                cancellationTokenSource = new CancellationTokenSource();
                isStarted = true;
                new Thread(() => ReadLoop(newStream)) { IsBackground = true, Name = "NetPipeClient " + Address }.Start();
            }

            Connected?.Invoke(this);
            return true;
        }

        public Task<bool> StartAsync(MessageClientStartOptions startOptions = null)
            => Task.Run(() => Start(startOptions));

        public void Write(string message) => SendMessage(message);

        public void SendMessage(string message)
        {
            var current = stream;
            if (!isStarted || current == null)
                throw new Exceptions.NotConnectedException($"Not connected to '{Address}'.");

            try
            {
                lock (writeLock)
                    NetPipeFrames.Write(current, message);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                OnDisconnected(current);
                throw new Exceptions.NotConnectedException($"Not connected to '{Address}': {ex.Message}");
            }
        }

        public void Disconnect()
        {
            var current = stream;
            if (current != null)
                OnDisconnected(current);
        }

        public void Stop() => Disconnect();

        public void Dispose() => Disconnect();

        private void ReadLoop(NamedPipeClientStream current)
        {
            try
            {
                string message;
                while ((message = NetPipeFrames.Read(current)) != null)
                {
                    try
                    {
                        MessageReceived?.Invoke(this, message);
                    }
                    catch (Exception ex)
                    {
                        Error?.Invoke(this, ex);
                    }
                }
            }
            catch (Exception)
            {
                // the pipe broke or was closed
            }

            OnDisconnected(current);
        }

        private void OnDisconnected(NamedPipeClientStream current)
        {
            CancellationTokenSource cts;
            lock (syncRoot)
            {
                if (stream != current)
                    return;

                stream = null;
                isStarted = false;
                cts = cancellationTokenSource;
            }

            current.Dispose();
            cts.Cancel();
            Disconnected?.Invoke(this);
        }
    }
}
