using System;
using System.Windows;
using DryIoc;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using GarmeVan.Common;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.Shell;
using GarmeVan.SiteRemote;
using GarmeVan.Startup.Sensors;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

/// <summary>
/// GarmeVan remote services
/// </summary>
internal sealed class KioskServiceHost : IDisposable
{
    /// <summary>
    /// Dependency container holding the services
    /// </summary>
    private readonly Container _container;

    /// <summary>
    /// Message server listening for remote access
    /// </summary>
    private readonly MessageServer _messageServer;

    /// <summary>
    /// Remote message client
    /// </summary>
    private MessageClient _messageClient;

    /// <summary>
    /// Disposes the SiteRemote service
    /// </summary>
    public void Dispose()
    {
        _container.Dispose();
    }

    /// <summary>
    /// Called when MessageServer encounters an error
    /// </summary>        
    private void OnServerError(JsonRPC.Messages.Client.Error error, string messageId, string userName)
    {
        var logger = _container.Resolve<ILogger>();

        var stackTrace = error.ToException().StackTrace;
        if (!String.IsNullOrEmpty(stackTrace))
        {
            stackTrace = Environment.NewLine + stackTrace;
        }

        if (String.IsNullOrEmpty(userName))
        {
            logger.Error($"ErrorCode: {(JsonRPC.Messages.Client.Error.ErrorCode)error.Code}, Message: {error.Message}{stackTrace}", "SiteRemote", LogType.FileAndServer);
        }
        else
        {
            logger.Error($"Remote user '{userName}' has encountered an exception. ErrorCode: {(JsonRPC.Messages.Client.Error.ErrorCode)error.Code}, Message: {error.Message}{stackTrace}", "SiteRemote", LogType.FileAndServer);
        }
    }

    /// <summary>
    /// Prepares the GarmeVan services
    /// </summary>
    public bool PrepareServices()
    {
        return WaitingForServices.PrepareGarmeVanServices(ignoreTimeOut: true);
    }

    public void Stop()
    {
        _messageServer.Stop();
    }

    private ISiteRemote GetSiteRemote()
    {
        return _container.Resolve<ISiteRemote>();
    }

    private KeyboardActivityMonitor GetKeyboardActivityMonitor()
    {
        return _container.Resolve<KeyboardActivityMonitor>();
    }
}
