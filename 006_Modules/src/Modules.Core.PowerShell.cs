/*
 * Runs a site-remote job that restarts the client, shuts down the client or the computer, or
 * resets the runtime. The command comes from the constructor string or, failing that, from the
 * numeric "Command" parameter when Execute runs. Execute validates it, reports completion, and
 * only then lets ApplyCommand act on it through the runtime resolved from the container.
 */
using DryIoc;
using GarmeVan.Common.Contracts;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.SiteRemote;
using System.Collections.Generic;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

internal sealed class PowerCommandJob : SiteRemoteJobBase
{
    /// <summary>
    /// Values run from 0 to 5 in declared order. Execute treats anything outside Restart through
    /// Last as invalid, so a new command must be added before Last or Last must be moved to it.
    /// </summary>
    public enum Command
    {
        None,
        Restart,
        Shutdown,
        Logoff,
        Reset,
        ShutdownMachine,
        
        Last = ShutdownMachine
    }

    public PowerCommandJob(string command, DryIoc.Container container)
    : base("Powershell", container)
    {
        logger_ = container.Resolve<ILogger>();

        // Names must match case-sensitively, for example "Command.Restart". Any other string,
        // including null, leaves None so that Execute falls back to the parameters.
        if (string.Compare(command, "Command.Restart", false) == 0)
        {
            _command = Command.Restart;
        }
        else if (string.Compare(command, "Command.Shutdown", false) == 0)
        {
            _command = Command.Shutdown;
        }
        else if (string.Compare(command, "Command.ShutdownMachine", false) == 0)
        {
            _command = Command.ShutdownMachine;
        }
        else if (string.Compare(command, "Command.Logoff", false) == 0)
        {
            _command = Command.Logoff;
        }
        else if (string.Compare(command, "Command.Reset", false) == 0)
        {
            _command = Command.Reset;
        }
        else
        {
            _command = Command.None;
        }
    }

    public override void Execute(Dictionary<string, string> parameters)
    {
        if (_command == Command.None)
        {
            try
            {
                // A missing key or a non-numeric value throws and is swallowed, leaving None. A
                // number such as "2" becomes Shutdown.
                _command = (Command)System.Convert.ToInt32(parameters[("Command")]);
            }
            catch
            {
                ;
            }
        }

        if (_command <= Command.None || _command > Command.Last)
        {
            // The result is 32 when a Command parameter was given but was invalid, for example
            // "7", and 1 when it was absent.
            SetResult(((parameters.ContainsKey(("Command"))) ? (32) : (1)));

            logger_.Error("Invalid parameters specified for site remote job.", null, LogType.GarmeVan);

            FireJobCompleted();
        }
        else
        {
            // Completion is signalled before the command runs, since ApplyCommand may restart,
            // exit or reset the runtime.
            FireJobCompleted();

            ApplyCommand();
        }
    }

    protected bool ApplyCommand()
    {
        var runtime = container.Resolve<IRuntime>();

        logger_.Info(string.Format("Executing PowerShell job, command: {1}", Name, _command), null, LogType.GarmeVan);

        switch (_command)
        {
            case Command.Restart:
                runtime.Restart("SiteRemote job" + Name + " succeeded.");
                break;
            case Command.Shutdown:
                runtime.Exit(new ExitSettings()
                {
                    Type = ExitType.Shutdown,
                    Target = ExitTarget.GarmeVanClient,
                    Reason = "SiteRemote job" + Name + " succeeded."
                });
                break;
            case Command.ShutdownMachine:
                runtime.Exit(new ExitSettings()
                {
                    Type = ExitType.Shutdown,
                    Target = ExitTarget.Computer,
                    Reason = "SiteRemote job" + Name + " succeeded."
                });
                break;
            case Command.Logoff:
            // Logoff falls through to the same runtime reset as Reset.
            case Command.Reset:
                runtime.Reset();
                break;
        }

        return true;
    }

    protected Command _command;
    private readonly ILogger logger_;
}
