/*
 * Builds the client's outgoing command objects, each an IClientCommand, from call arguments plus
 * the four services injected at construction. Most methods just forward their arguments to one
 * command constructor and add a stored service where that command needs one, such as local
 * settings, the registration, the screenshot manager or the logger factory. The directory listing
 * is the exception: the file information is gathered inside the factory call, and the command only
 * wraps the finished result. Several methods hand back a typed response through an out parameter
 * that the command constructor fills.
 */
#region Imports

using System.Collections.Generic;
using Dralevio.Common;
using Dralevio.Collections.SpecializedT;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Client.Screenshot;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using GarmeVan.Remote.Client;

#endregion

namespace Dralevio.Longinus.Client.Net.WebSockets
{
  public class ClientCommandFactory : IClientCommandFactory
  {
    private readonly IClientRegistration clientRegistration;
    private readonly ILoggerFactory      loggerFactory;
    private readonly ILocalSettings      localSettings;
    private readonly IScreenshotManager  screenshotManager;

    /// <summary>
    /// The stored services are handed to commands built later, so every factory method depends on
    /// this constructor having run with them; clientRegistration, loggerFactory and the screenshot
    /// manager are rejected here when null.
    /// </summary>
    public ClientCommandFactory(
      IClientRegistration clientRegistration,
      ILoggerFactory      loggerFactory,
      ILocalSettings      localSettings,
      IScreenshotManager  screenshotMananger)
    {
      Microsoft.Requires.NotNull(clientRegistration, nameof(clientRegistration));
      Microsoft.Requires.NotNull(loggerFactory,  nameof(loggerFactory));
      Microsoft.Requires.NotNull(screenshotMananger, nameof(screenshotMananger));

      this.clientRegistration = clientRegistration;
      this.loggerFactory      = loggerFactory;
      this.localSettings      = localSettings;
      this.screenshotManager  = screenshotMananger;
    }

    #region IClientCommandFactory

    public IClientCommand AppListClientCommand(IEnumerable<k_ApplicationConfiguration> allApps, IEnvironmentDescription environment)
    {
      return new ApplicationListCommand(allApps, environment);
    }

    public IClientCommand ComponentInfoClientCommand(string componentKey, e_SoftwareQueryType queryType, IEnvironmentDescription environmentDescription)
    {
      // The query type and component key are forwarded with the local settings, so the query can
      // resolve paths against this machine's configuration.
      return new ExecutablePathQuery(componentKey, queryType, environmentDescription, localSettings);
    }

    public IClientCommand DirectoryInfoClientCommand(string directoryPath, e_DirectoryInfoDetails details, string search, long skip, long take, System.Threading.CancellationToken cancellationToken)
    {
      // The search pattern is passed only when details is not the enum's default value, and
      // default(string) is passed otherwise. The listing, paged by skip and take and cancellable
      // through the token, runs here before the command exists.
      var fileInfos = SerializableFileInfo.GetFileInfo(directoryPath, details, details != default(e_DirectoryInfoDetails) ? search : default, skip, take, cancellationToken);
      return new FileInfoCommand(fileInfos);
    }

    public IClientCommand DiskInfoClientCommand(bool removable)
    {
      return new DiskInfoCommand(removable);
    }

    public IClientCommand FileDownloadClientCommandV1(long length, int offsetNotUsedAlwaysZero, string jobIdx, out FileDownloadV1CommandResponse result)
    {
      // The response object comes from the command constructor's out parameter, so the caller gets
      // it together with the command.
      return new FileDownloadCommand(length, jobIdx, out result);
    }

    public IClientCommand JobResultClientCommand(IClientJob job, out JobResultCommandResponse result)
    {
      return new JobResultCommand(job, out result);
    }

    public IClientCommand JobResultClientCommand(IClientJob job)
    {
      // Same as the overload above, but the response produced through the out parameter is
      // discarded.
      return new JobResultCommand(job, out var _);
    }

    public IClientCommand JobResultClientCommand(string jobIdx, ushort progress, e_JobResult jobResult, string message, int errorCode, e_JobExecutionState state)
    {
      // Builds a result from explicit fields instead of an IClientJob, so a result can be reported
      // for a job identified only by its jobIdx string.
      return new JobResultCommand(jobIdx, progress, jobResult, message, errorCode, state, out var __);
    }

    public IClientCommand MachineInfoClientCommand(
      IEnvironmentDescription                       environment,
      IEnumerable<k_ApplicationConfiguration>       allApps,
      IBlackboardManager                            blackboardManager)
    {
      // The command combines the given environment and application list with the factory's local
      // settings and client registration.
      return new MachineInfoCommand(environment, localSettings, allApps, clientRegistration);
    }

    public IClientCommand ScreenCaptureClientCommand(IEnvironmentDescription env, e_ScreenshotType format, e_ScreenshotQuality quality, int width, int height, int width2,
      int height2)
    {
      // Both size pairs and the format and quality are forwarded unchanged to the command,
      // together with the injected screenshot manager.
      return new ScreenshotCommand(env, screenshotManager, format, quality, width, height, width2, height2);
    }

    public IClientCommand SynchronizeBlackboardClientCommand(IBlackboardManager blackboardManager, string ctsPrefix, long? ctsMinVersion, string stcPrefix)
    {
      // The client-to-server prefix and minimum version and the server-to-client prefix are
      // forwarded as given, along with the injected logger factory.
      return new BlackboardSyncCommand(loggerFactory, blackboardManager, ctsPrefix, ctsMinVersion, stcPrefix);
    }

    public IClientCommand WmiDataClientCommand(string jobId, IEnumerable<GarmeVan.Remote.Client.Instrumentation.WmiInstanceData> data)
    {
      return new WmiInstancesCommand(jobId, data);
    }
    #endregion
  }
}
