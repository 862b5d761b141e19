/*
 * Changes a user's password through the users service and turns the outcome into a command return
 * code. Execute blocks on ExecuteAsync, which first resolves the credentials to act on from the
 * options. It then logs the target, calls the service with the new password, and logs success or
 * failure. Every credential-resolution failure and every exception from the service call is logged
 * and yields UnableToChangePassword.
 */
using System;
using System.Threading.Tasks;
using GarmeVan.Common.User;
using GarmeVan.SystemPatcher;
using GarmeVan.SystemPatcher.Commands;
using Resources = GarmeVan.SystemPatcher.Resources.Resources;

internal sealed class ChangePasswordHandler : ServiceCommandBase<ChangePasswordOptions>
{
    public ChangePasswordHandler(JsonRPC.MessageClient messageClient) : base(messageClient)
    {
    }

    public override CommandReturnCode Execute(ChangePasswordOptions opts)
    {
        // Blocks the caller until the async work finishes, because the base class expects a
        // synchronous result.
        return ExecuteAsync(opts).GetAwaiter().GetResult();
    }

    private async Task<CommandReturnCode> ExecuteAsync(ChangePasswordOptions opts)
    {
        var result = ResolveUserCredentials(opts, out var credentials);

        // Each of these three resolution outcomes stops the command before the service is
        // contacted, each with its own error message.
        switch (result)
        {
            case GetDefaultOrSpecifiedUserCredentialsResult.MissingUserName:
                LogError(Resources.Program_MissingUserName);
                return CommandReturnCode.UnableToChangePassword;
            case GetDefaultOrSpecifiedUserCredentialsResult.MissingPassword:
                LogError(Resources.Program_User_MissingPassword);
                return CommandReturnCode.UnableToChangePassword;
            case GetDefaultOrSpecifiedUserCredentialsResult.MissingGarmeVanUser:
                LogError(Resources.Program_MissingGarmeVanUserCredentials);
                return CommandReturnCode.UnableToChangePassword;
        }

        LogInfo(string.Format(Resources.ChangeUserPassword, credentials));
        
        try
        {
            // ConfigureAwait(false) lets the continuation run on any thread, which avoids waiting
            // for a context already occupied by the blocked Execute.
            await UsersService.ChangePassword(credentials, opts.NewPassword).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            LogError(string.Format(Resources.UserPasswordChangeFailed, credentials));
            // The full exception text is logged separately so the stack trace appears in the log.
            LogError(ex.ToString());
            return CommandReturnCode.UnableToChangePassword;
        }

        LogInfo(string.Format(Resources.UserPasswordChanged, credentials));
        return CommandReturnCode.Ok;
    }
}
