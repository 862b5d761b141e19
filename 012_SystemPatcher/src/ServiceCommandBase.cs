/*
 * Serves as the base for commands that talk to the service over a message client. The constructor
 * obtains typed proxies for the system, users, application-entry and logger services, and
 * subclasses use them from Execute. Each log helper sends the message to the remote logger under
 * the component id, then to the console. ResolveUserCredentials chooses between the stored service
 * user and explicitly supplied credentials.
 */
using JsonRPC;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.User;
using GarmeVan.SystemPatcher.Commands;
using System;

internal abstract class ServiceCommandBase<T> : ICommand<T>
{
    protected readonly MessageClient MessageClient;
    protected readonly IGarmeVanServiceApplicationEntry ApplicationEntryService;
    protected readonly IGarmeVanServiceLogger LoggerService;
    protected readonly IGarmeVanServiceSystem SystemService;
    protected readonly IGarmeVanServiceUsers UsersService;

    public abstract CommandReturnCode Execute(T options);

    public ServiceCommandBase(MessageClient messageClient)
    {
        MessageClient = messageClient;
        // The proxies are created once per command instance and shared by all of its calls.
        SystemService = messageClient.GetProxy<IGarmeVanServiceSystem>();
        UsersService = messageClient.GetProxy<IGarmeVanServiceUsers>();
        ApplicationEntryService = messageClient.GetProxy<IGarmeVanServiceApplicationEntry>();
        LoggerService = messageClient.GetProxy<IGarmeVanServiceLogger>();
    }

    protected void LogInfo(string message)
    {
        LoggerService.Info(message, facility: LogConstants.COMPONENT_ID);
        // Remote logging runs first, so if it throws, the console line is not written.
        Console.WriteLine(message);
    }

    protected void LogError(string message)
    {
        LoggerService.Error(message, facility: LogConstants.COMPONENT_ID);
        Console.WriteLine(message);
    }

    protected void LogError(Exception ex)
    {
        LoggerService.Error(ex.ToString(), facility: LogConstants.COMPONENT_ID);
        Console.WriteLine(ex.ToString());
    }

    /// <summary>
    /// With both name and password empty, this returns the stored credentials, or
    /// MissingGarmeVanUser if none are stored. A name without a password gives MissingPassword, and
    /// a password without a name gives MissingUserName. Domain is passed through unchecked.
    /// userCredentials is null on every failure result.
    /// </summary>
    protected GetDefaultOrSpecifiedUserCredentialsResult ResolveUserCredentials(
        UserCredentialsOptions opts, out UserCredentials userCredentials)
    {
        userCredentials = null;
        if (string.IsNullOrEmpty(opts.UserName) && string.IsNullOrEmpty(opts.Password))
        {
            userCredentials = SystemService.GarmeVanUserCredentials;
            if (userCredentials == null)
                return GetDefaultOrSpecifiedUserCredentialsResult.MissingGarmeVanUser;
        }
        else
        {
            if (string.IsNullOrEmpty(opts.UserName))
            {
                return GetDefaultOrSpecifiedUserCredentialsResult.MissingUserName;
            }

            if (string.IsNullOrEmpty(opts.Password))
            {
                return GetDefaultOrSpecifiedUserCredentialsResult.MissingPassword;
            }

            userCredentials = new UserCredentials(opts.UserName, opts.Password, opts.Domain);
        }

        return GetDefaultOrSpecifiedUserCredentialsResult.Ok;
    }
}
