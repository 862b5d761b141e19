using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Newtonsoft.Json;
using GarmeVan.Content;
using GarmeVan.Modules.Contracts.Logger;
using ThreadState = System.Threading.ThreadState;

/// <summary>
///     Worker.
///     Runs the ContentService node-process and communicates with its JSON-RPC-Server.
/// </summary>
[SuppressMessage("ReSharper", "InconsistentNaming")]
internal sealed partial class BootstrapHost : IDisposable
{
    // ReSharper disable once StringLiteralTypo
    private static readonly string ssModulesPath =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "GarmeVan\\ssmods");

    private readonly BootstrapService bootstrapService;
    private readonly IConfigurationProvider configurationProvider;
    private readonly AutoResetEvent dataAvailable = new AutoResetEvent(false);
    private readonly CallbackEmitter eventProcessor;
    private readonly ManualResetEvent exitEvent = new ManualResetEvent(false);
    private readonly ContentServiceEndpoint contentServiceEndpoint;
    private readonly JsonSerializer jsonSerializer;
    private readonly JsonSerializerSettings jsonSerializerSettings;
    private readonly ILogger logger;
    private readonly ManualResetEvent runEvent = new ManualResetEvent(false);
    private readonly Timer pongTimer;
    private readonly ManualResetEvent resetEvent = new ManualResetEvent(true);
    private readonly AutoResetEvent pongMissed = new AutoResetEvent(false);
    private readonly Thread thread;
    private readonly IJsonRpc<IBootstrapService> bootstrapRpc;
    private readonly ContentService contentService;
    private readonly GarmeVanWatcher monitor;
    private bool disposed;
    private volatile bool isConnected;
    private Process process;

    public BootstrapHost(ILogger logger,
        IJsonRpc<IBootstrapService> bootstrapRpc, JsonSerializer jsonSerializer,
        JsonSerializerSettings jsonSerializerSettings, BootstrapService bootstrapService, 
        GarmeVanWatcher monitor, IConfigurationProvider configurationProvider,
        ContentServiceEndpoint contentServiceEndpoint,
        CallbackEmitter eventProcessor, ContentService contentService)
    {
        this.logger = logger;
        this.bootstrapRpc = bootstrapRpc;
        this.jsonSerializer = jsonSerializer;
        this.jsonSerializerSettings = jsonSerializerSettings;
        this.bootstrapService = bootstrapService;
        this.eventProcessor = eventProcessor;
        this.contentServiceEndpoint = contentServiceEndpoint;
        this.configurationProvider = configurationProvider;
        this.monitor = monitor;
        this.contentService = contentService;
        this.pongTimer = new Timer(this.OnHeartBeatTimerTick, null, -1, -1);



        this.bootstrapService.PongReceived += this.OnPongReceived;
        this.bootstrapService.StateChanged += this.OnServiceStateChanged;

        this.eventProcessor.CallbackEmitted +=
            (sender, e) => this.Write(
                this.process,
                $"{EventDispatch.CallbackDataPrefix}{e.CallbackId} {JsonConvert.SerializeObject(e.Parameters, this.jsonSerializerSettings)}\r\n");

        configurationProvider.ConfigurationChanged += OnConfigurationChanged;
        monitor.StateChanged += OnGarmeVanStateChanged;
        contentServiceEndpoint.ActiveStateChanged += OnGarmeVanStateChanged;
        contentServiceEndpoint.ActiveStateChanged += (s, e) =>
        {
            if (!contentServiceEndpoint.IsUserActive) {
                // exit active edit mode, so that the user doesn't have to click back manually when activity is resumed
                this.Write(this.process, $"{InputProcessService.InDataPrefix}e-off\r\n");
            }
        };

        this.thread = new Thread(this.ThreadProc);
        this.thread.Start(); // get contentservice going immediately at startup
    }

    /// <summary>
    ///     Writes a line to the input of the node process
    /// </summary>
    /// <param name="target">The process to write to</param>
    /// <param name="line">The line to write</param>
    private void Write(Process target, string line)
    {
        if (target == null)
        {
            return;
        }

        if (!ProcessInputWriter.TryWriteLine(target, line) && target == this.process && this.isConnected)
        {
            this.dataAvailable.Set();
        }
    }

    /// <summary>
    ///     Disposes this instance
    /// </summary>
    public void Dispose()
    {
        this.ReleaseResources(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Executes the func object by a retry strategy
    /// </summary>
    /// <param name="action">The operation to be executed</param>
    /// <param name="timeout">The timeout to wait</param>
    /// <param name="maximumSleeptime">The maximum amount of time to sleep between retries</param>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void DoWithRetry(Action action, TimeSpan timeout, TimeSpan maximumSleeptime)
    {
        var r = new Random();
        var cancelsleep = TimeSpan.Zero;
        var retries = 0;

        while (true)
        {
            try
            {
                action();
                break;
            }
            catch (Exception)
            {
                var sleeptime =
                    TimeSpan.FromMilliseconds(Math.Min(Math.Pow(2, retries) + r.Next(0, 1000), maximumSleeptime.TotalMilliseconds));
                cancelsleep += sleeptime;

                if (cancelsleep > timeout)
                {
                    throw;
                }

                Thread.Sleep(sleeptime);
                retries += 1;
            }
        }
    }

    /// <summary>
    ///     Processes a thread and monitors the thread exit signal
    /// </summary>
    private void ThreadProc()
    {
        ProcessInputWriter.RunLoop(this.runEvent, this.resetEvent, this.exitEvent, this.EnsureStarted,
            this.Stop, 5000);
    }

    /// <summary>
    ///     Stops execution of the instance
    /// </summary>
    private void Stop()
    {
        this.isConnected = false;

        this.pongTimer.Change(-1, -1);
        this.pongMissed.Reset();
        this.dataAvailable.Reset();
        this.bootstrapService.Reset();
    }

    /// <summary>
    ///     Kills the node process
    /// </summary>
    private void KillProcess()
    {
        var node = this.process;
        if (node == null)
        {
            return;
        }

        ProcessInputWriter.EnsureExited(node);

        this.process = null;
        node.Dispose();
    }

    /// <summary>
    ///     Configuration has changed, triggered by settings
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void OnConfigurationChanged(object sender, EventArgs e)
    {
        this.logger.Debug("Configuration changed.");

        if (string.IsNullOrEmpty(this.configurationProvider.Configuration.MachineGuid))
        {
            this.runEvent.Reset();

            this.resetEvent.Set();
        }
        else
        {
            this.resetEvent.Reset();

            if (this.isConnected)
            {
                this.dataAvailable.Set();
            }

            this.runEvent.Set();
        }
    }

    /// <summary>
    ///     The service state changed.
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void OnServiceStateChanged(object sender, EventArgs e)
    {
        this.SignalTerminate();
    }

    /// <summary>
    ///     The GarmeVan state changed.
    ///     Trigger command control if GarmeVan is up.
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void OnGarmeVanStateChanged(object sender, EventArgs e)
    {
        this.contentService.SetRunning(this.monitor.IsGarmeVanRunning); // notify controls about current state

        this.SignalTerminate();
    }

    private void SignalTerminate()
    {
        if (this.bootstrapService.State.IsUpdatePending && (!this.monitor.IsGarmeVanRunning || !this.contentServiceEndpoint.IsUserActive) && this.isConnected)
        {
            this.logger.Debug("Received GarmeVan restart request - signal restart. IsUserActive=" + (!contentServiceEndpoint.IsUserActive ? "false" : "true"));
            this.dataAvailable.Set();
        }
    }

    /// <summary>
    ///     A Pong was received, triggered by the ContentServer
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void OnPongReceived(object sender, EventArgs e)
    {
        this.pongTimer.Change(60 * 1000, -1);
    }

    /// <summary>
    ///     Data was received, triggered by the Node-process
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The <see cref="DataReceivedEventArgs" /> instance containing the event data.</param>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    // ReSharper disable once RedundantCatchClause
    private void OutputDataReceived(object sender, DataReceivedEventArgs e)
    {
        if (e.Data == null)
        {
            return;
        }

        if (e.Data.IndexOf(JsonRpcPrefix) == 0)
        {
            var process = (Process)sender;

            try
            {
                this.Write(process, JsonRpcPrefix + this.bootstrapRpc.Invoke(e.Data.Substring(JsonRpcPrefix.Length)));
            }
            catch (ObjectDisposedException)
            {
                // All safe.
            }
        }
        else
        {
            this.logger.Debug(e.Data);
        }
    }

    /// <summary>
    ///     Error on output was received, triggered by the Node-process
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The <see cref="DataReceivedEventArgs" /> instance containing the event data.</param>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void ErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(e.Data))
        {
            return;
        }

        this.logger.Error(e.Data);
    }

    /// <summary>
    ///     A pong was expected, triggerd by the Timer
    /// </summary>
    /// <param name="sender">The sender</param>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void OnHeartBeatTimerTick(object sender)
    {
        if (!this.isConnected)
        {
            return;
        }

        this.pongMissed.Set();
    }

    /// <summary>
    ///     Exports all root certificates to a file, important for HTTPS requests in the ContentService
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void ExportRootCertificates(string certificateFilePath)
    {
        using (var tw = new StreamWriter(new FileStream(certificateFilePath, FileMode.Create)))
        {
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                foreach (var cert in store.Certificates)
                {
                    tw.WriteLine("-----BEGIN CERTIFICATE-----");
                    tw.WriteLine(Convert.ToBase64String(cert.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks));
                    tw.WriteLine("-----END CERTIFICATE-----");
                }

                store.Close();
            }
        }
    }

    private void DumpCertificate(StoreName name, StoreLocation location, TextWriter writer)
    {
    }

    #region IDisposable Support

    /// <summary>
    ///     Disposes this instance
    /// </summary>
    /// <param name="disposing">The current disposing state</param>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
    [SuppressMessage("Microsoft.Usage", "CA2213:Disposable fields should be disposed")]
    protected void ReleaseResources(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        if (disposing)
        {
            // Cancel thread
            this.exitEvent.Set();
            this.runEvent.Reset();
            this.resetEvent.Set();

            if (this.thread != null && !this.thread.Join(6000))
            {
                this.thread.Abort();

                if (!this.thread.Join(6000))
                {
                    throw new TimeoutException("Failed stopping work thread");
                }
            }

            this.pongTimer.Dispose();

            this.KillProcess();
        }

        this.disposed = true;
    }

    #endregion IDisposable Support
}
