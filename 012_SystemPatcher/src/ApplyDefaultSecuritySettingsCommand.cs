/*
 * Applies a user's default system security settings, then records that user's credentials in the
 * system service. Credentials are resolved from the options, the defaults are loaded for them, and
 * the defaults are applied while users-service audit events go to the logger. Each failing stage
 * logs and returns its own code, so the stored credentials change only after loading and applying
 * both succeed.
 */
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Security.Applicators;
using GarmeVan.Common.User;
using GarmeVan.SystemPatcher.Commands;
using System;
using System.ServiceProcess;
using System.Threading.Tasks;

internal sealed class ApplyDefaultSecuritySettingsCommand : ServiceCommandBase<UserCredentialsOptions>
{
    public ApplyDefaultSecuritySettingsCommand(JsonRPC.MessageClient messageClient) : base(messageClient)
    {
    }

    public override CommandReturnCode Execute(UserCredentialsOptions opts)
    {
        // Blocks on the async work; the awaits below use ConfigureAwait(false) so their
        // continuations do not need the caller's synchronization context, which this wait holds.
        return ExecuteAsync(opts).GetAwaiter().GetResult();
    }

    private async Task<CommandReturnCode> ExecuteAsync(UserCredentialsOptions opts)
    {
        UserCredentials userCredentials;

        // Only the three missing-credential results return here; any other result continues with
        // userCredentials filled.
        switch (ResolveUserCredentials(opts, out userCredentials))
        {
            case GetDefaultOrSpecifiedUserCredentialsResult.MissingUserName:
                LogError("Please specify or set a valid Windows account name for the GarmeVan user.");
                return CommandReturnCode.UnableToApplyDefaultSettings;

            case GetDefaultOrSpecifiedUserCredentialsResult.MissingPassword:
                LogError("Please specify or set the password for the Windows account of the GarmeVan user.");
                return CommandReturnCode.UnableToApplyDefaultSettings;

            case GetDefaultOrSpecifiedUserCredentialsResult.MissingGarmeVanUser:
                LogError("Please specify a valid user for the GarmeVan user with the command line options (-u, --user and -p, --password).");
                return CommandReturnCode.UnableToApplyDefaultSettings;
        }

        LogInfo(string.Format("Try loading default security settings for user '{0}'...", userCredentials));
        SystemSecuritySettings defaultSystemSecuritySettings;

        try
        {
            // A failure here returns UnableToFindDefaultSettings, distinct from the apply failure
            // code below.
            defaultSystemSecuritySettings = await UsersService.GetDefaultSystemSecuritySettings(userCredentials).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            LogError(string.Format("Unable to load default Garmevan System Security Settings for user {0}, error: {1}", userCredentials, e.Message));
            LogError(e.ToString());

            return CommandReturnCode.UnableToFindDefaultSettings;
        }

        try
        {
            // Subscribed just before applying so this run's audit events are logged; the finally
            // block detaches the handler on success and failure alike, so it never outlives the
            // command.
            UsersService.ApplySecuritySettingsAudit += OnAuditMessage;
            await UsersService.ApplySystemSecuritySettings(userCredentials, defaultSystemSecuritySettings).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            LogError(string.Format("Error loading and applying Garmevan System Security Settings for user {0}, error: {1}", userCredentials, e.Message));
            LogError(e.ToString());

            return CommandReturnCode.UnableToApplyDefaultSettings;
        }
        finally
        {
            UsersService.ApplySecuritySettingsAudit -= OnAuditMessage;
        }

        // Reached only after load and apply succeed; FailIfUserLoggedInCommand reads these stored
        // credentials.
        SystemService.GarmeVanUserCredentials = userCredentials;
        LogInfo(string.Format("GarmeVan user '{0}' has been successfully configured.", userCredentials));

        return CommandReturnCode.Ok;
    }

    /// <summary>
    /// Logs each audit as "Category - Message" at the matching level; types other than Normal,
    /// Warning and Error are dropped.
    /// </summary>
    private void OnAuditMessage(AuditEventArgs e)
    {
        switch (e.Type)
        {
            case AuditType.Normal:
                LoggerService.Info(string.Concat(e.Category, " - ", e.Message));
                break;

            case AuditType.Warning:
                LoggerService.Warn(string.Concat(e.Category, " - ", e.Message));
                break;

            case AuditType.Error:
                LoggerService.Error(string.Concat(e.Category, " - ", e.Message));
                break;
        }
    }
}
