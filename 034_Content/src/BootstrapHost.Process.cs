using System.Diagnostics;
using System.IO;
using System.Threading;

internal sealed partial class BootstrapHost
{
    /// <summary>Prefix of the JSON-RPC lines the node process writes and gets its answers with.</summary>
    internal const string JsonRpcPrefix = "#rpc:";

    /// <summary>The ContentService script among the modules.</summary>
    internal static readonly string ScriptPath = Path.Combine(ssModulesPath, "index.js");

    /// <summary>
    ///     Starts the node process and keeps it until it must restart (data available, pong missed) or stop (reset, exit),
    ///     then kills it.
    /// </summary>
    private void EnsureStarted()
    {
        Directory.CreateDirectory(ssModulesPath);
        var certificateFilePath = Path.Combine(ssModulesPath, "certificates.pem");
        this.ExportRootCertificates(certificateFilePath);

        var startInfo = new ProcessStartInfo("node", "\"" + Path.GetFullPath(ScriptPath) + "\"")
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Path.GetFullPath(ssModulesPath)
        };
        startInfo.EnvironmentVariables["NODE_PATH"] = Path.GetFullPath(ssModulesPath);
        startInfo.EnvironmentVariables["NODE_EXTRA_CA_CERTS"] = Path.GetFullPath(certificateFilePath);

        var node = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
        node.OutputDataReceived += this.OutputDataReceived;
        node.ErrorDataReceived += this.ErrorDataReceived;
        node.Exited += (sender, e) => this.dataAvailable.Set();
        this.dataAvailable.Reset();
        node.Start();
        this.process = node;
        node.BeginOutputReadLine();
        node.BeginErrorReadLine();

        this.isConnected = true;
        this.pongTimer.Change(60 * 1000, -1);
        this.logger.Debug("ContentService process started.");

        WaitHandle.WaitAny(new WaitHandle[] { this.dataAvailable, this.pongMissed, this.resetEvent, this.exitEvent });

        this.isConnected = false;
        this.KillProcess();
    }
}
