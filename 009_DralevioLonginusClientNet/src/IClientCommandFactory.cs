namespace Dralevio.Longinus.Client.Net
{
    using GarmeVan.Remote.Client;
    using System.Collections.Generic;
    using System.Threading;

    using Dralevio.Common;
    using Dralevio.Collections.SpecializedT;
    using Dralevio.Longinus.Common;

    using GarmeVan.Remote.Client.Instrumentation;

    /// <summary>
    /// Facility to create commands to deliver messages to other instances usually over a network connection.
    /// </summary>
    public interface IClientCommandFactory
    {
        /// <summary>
        /// Creates a command that represents a request to get information about all installed
        /// GarmeVan apps
        /// </summary>
        IClientCommand AppListClientCommand(IEnumerable<k_ApplicationConfiguration> all, IEnvironmentDescription environment);

        IClientCommand ComponentInfoClientCommand(string componentKey, e_SoftwareQueryType queryType, IEnvironmentDescription env);

        IClientCommand DirectoryInfoClientCommand(string directoryPath, e_DirectoryInfoDetails details, string search, long skip, long take, CancellationToken cancellationToken);

        /// <summary>
        /// Creates a command that represents a request to get information about all connected
        /// physic storage resource on the client (sub-)system.
        /// </summary>
        /// <returns>An informational command.</returns>
        IClientCommand DiskInfoClientCommand(bool removable);

        IClientCommand FileDownloadClientCommandV1(long size, int offset, string jobIdx, out FileDownloadV1CommandResponse result);

        IClientCommand JobResultClientCommand(IClientJob oldJob);

        /// <summary>
        /// Creates a command that represents a request to execute a finished job on a client (sub-)system.
        /// </summary>
        /// <param name="finishedJob">The job to finish.</param>
        /// <returns>An informational command.</returns>
        IClientCommand JobResultClientCommand(IClientJob finishedJob, out JobResultCommandResponse result);

        /// <summary>
        /// Creates a command that represents a request to execute a job on a client (sub-)system.
        /// </summary>
        /// <param name="jobIdx">Idx of this job.</param>
        /// <param name="progress">Job progress information.</param>
        /// <param name="jobResult">Information about job state and success ability.</param>
        /// <param name="message">Message as optional information about the job state.</param>
        /// <param name="errorCode">Error code as optional information of result state.</param>
        /// <param name="state">Information about the internal execution state.</param>
        /// <returns>An informational command.</returns>
        IClientCommand JobResultClientCommand(string jobIdx, ushort progress, e_JobResult jobResult, string message, int errorCode, e_JobExecutionState state);

        /// <summary>
        /// Creates a command that represents a request to get informatiion about the machine.
        /// </summary>
        /// <returns>An informational command.</returns>
        IClientCommand MachineInfoClientCommand(IEnvironmentDescription environment, IEnumerable<k_ApplicationConfiguration> allApps, IBlackboardManager blackboardManager);

        IClientCommand ScreenCaptureClientCommand(IEnvironmentDescription env, e_ScreenshotType format, e_ScreenshotQuality quality, int width, int height, int width2, int height2);

        IClientCommand SynchronizeBlackboardClientCommand(IBlackboardManager blackboardManager, string ctsPrefix, long? minVersion, string stcPrefix);

        IClientCommand WmiDataClientCommand(string jobIdx, IEnumerable<WmiInstanceData> data);
    }
}
