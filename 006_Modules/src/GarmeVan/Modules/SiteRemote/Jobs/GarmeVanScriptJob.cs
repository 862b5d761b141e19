/*
 * Runs a site remote script job by launching a separate ScriptHost process under a watchdog and
 * talking to it over a named pipe message server. Execute stores the script, opens the pipe and
 * starts the watchdog. The host then reports through the RPC methods Finished or Failed. Abort and
 * an unexpected watchdog stop also end the job. A hasFinished flag under lock(this) lets only the
 * first of these four paths report completion, so FireJobCompleted runs at most once per job.
 */
using DryIoc;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.SiteRemote;
using GarmeVan.Watchdog;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Newtonsoft.Json;
using GarmeVan.Common;
using GarmeVan.Common.Module;
using IdIntValue = GarmeVan.Common.IdIntValue;

namespace GarmeVan.Modules.SiteRemote.Jobs
{
    [RPC("garmeVan.scriptHost", CacheType.None, false, false)]
    public class GarmeVanScriptJob : SiteRemoteJobBase
    {
        #region Fields

        static readonly IdIntValue IdValue = new IdIntValue();
        /// <summary>
        /// Each job draws its own number from a counter shared by all instances; it is passed to
        /// the host as an argument and names the pipe, pairing the two.
        /// </summary>
        readonly int scriptHostId = IdValue.Next;

        /// <summary>
        /// Set by whichever of Abort, Watchdog_Finished, Finished or Failed runs first; the others
        /// then skip reporting.
        /// </summary>
        private bool hasFinished;
        private MessageServer messageServer;
        private Watchdog.Watchdog watchdog;
        #endregion

        #region Constructor

        public GarmeVanScriptJob(Container container) : base("garmeVan.scriptHost", container)
        {
        }

        #endregion

        #region Properties
        private string scriptContent;
        [RPC(null, CacheType.None, false, false)]
        public string ScriptContent { get => scriptContent; private set => scriptContent = value; }


        #endregion

        #region Methods

        public override void Abort()
        {
            bool claimed;
            lock (this)
            {
                claimed = !hasFinished;
                hasFinished = true;
            }

            // The watchdog is stopped even when another path already finished the job.
            watchdog.Stop();

            if (claimed)
            {
                SetResult(JobErrors.JSJ_E_EXECUTESCRIPT_ABORTED, E_ABORT, "Aborted by site remote service");
                FireJobCompleted();
            }
        }

        public override void Execute(Dictionary<string, string> arguments)
        {
            // The dictionary indexer throws KeyNotFoundException when the "data" argument is
            // absent.
            ScriptContent = arguments["data"];

            var watchdogConfig = new WatchdogConfig();
            string startDirectory = Directory.GetCurrentDirectory();

            watchdogConfig.PingBehavior.PingType = PingType.Message;
            watchdogConfig.PingBehavior.IntervalInSeconds = 1;
            watchdogConfig.PingBehavior.GracePeriodInSeconds = 0;
            watchdogConfig.PingBehavior.PingTimeOutInSeconds = 300;

            // The host is launched from the ScriptHost folder under the current directory, with
            // scriptHostId as an extra argument.
            var electronHelper = new ElectronProcessHelper(Path.Combine(startDirectory, "ScriptHost"))
            {
                AdditionalArguments = scriptHostId.ToString()
            };
            watchdogConfig.Process = new ProcessConfig
            {
                FilePath = electronHelper.ElectronFilePath,
                Arguments = electronHelper.Arguments,
                WorkingDirectory = electronHelper.WorkingDir,
                StartAsChildProcess = true
            };

            // The pipe server is started before the watchdog launches the host, so it is already
            // listening when the host starts.
            this.messageServer =
                NetPipeServer.MessageServer(MessageServerNames.ScriptHost(scriptHostId));
            this.messageServer.Handler.RegisterInstance(this);
            this.messageServer.Start();


            watchdog = new Watchdog.Watchdog();
            watchdog.Finished += Watchdog_Finished;
            watchdog.Start(watchdogConfig);
        }


        private void Watchdog_Finished(bool wasFailure)
        {
            bool claimed;
            lock (this)
            {
                claimed = !hasFinished;
                hasFinished = true;
            }

            if (claimed)
            {
                SetResult(JobErrors.JSJ_E_EXECUTESCRIPT_ABORTED, E_ABORT, "Script host stopped unexpectedly");
                FireJobCompleted();
            }

            // The message server is disposed whenever the watchdog finishes, whether or not this
            // path reported completion.
            this.messageServer.Dispose();
        }


        [RPC(null, CacheType.None, false, false)]
        public void Finished()
        {
            lock (this)
            {
                if (hasFinished)
                    return;

                hasFinished = true;
            }

            // A successful run reports completion without calling SetResult.
            FireJobCompleted();
        }

        [RPC(null, CacheType.None, false, false)]
        public void Failed(string errors)
        {
            lock (this)
            {
                if (hasFinished)
                    return;

                hasFinished = true;
            }

            // The error text supplied by the host becomes the job's result message.
            SetResult(JobErrors.JSJ_E_EXECUTESCRIPT_EXECUTE_FAILED, E_FAIL, errors);
            FireJobCompleted();
        }

        #endregion

        /// <summary>
        /// The unchecked cast turns the HRESULT literal 0x80004004, which exceeds int range, into
        /// its negative int form.
        /// </summary>
        public const int E_ABORT = unchecked((int)0x80004004);
    }
}
