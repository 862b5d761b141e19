/*
 * Deletes a local user account through the remote users service and then clears any service
 * settings that still refer to that user. The target comes from ResolveUserCredentials: either an
 * explicit name and password, or the stored service user when both are empty. The command checks
 * that the account exists and deletes it only if it does. It then compares the target with the
 * stored service-user credentials and the autologon credentials, and reverts whichever match.
 */
using System;
using JsonRPC;
using GarmeVan.Common.User;
using GarmeVan.SystemPatcher.Commands;
using UserInfo = GarmeVan.Common.User.UserInfo;

internal sealed class DeleteUserCommand : ServiceCommandBase<DeleteUserOptions>
{
    public DeleteUserCommand(MessageClient messageClient) : base(messageClient)
    {
    }

    public override CommandReturnCode Execute(DeleteUserOptions opts)
    {
        // Execute must return synchronously, so it blocks on the async path. The awaits below use
        // ConfigureAwait(false), so their continuations do not need the blocked caller's
        // synchronization context.
        return ExecuteAsync(opts).GetAwaiter().GetResult();
    }

    private async System.Threading.Tasks.Task<CommandReturnCode> ExecuteAsync(DeleteUserOptions opts)
    {
        var userInfoResult = ResolveUserCredentials(opts, out var userToDelete);
        // Only the three failure results return early; Ok falls through with userToDelete set.
        switch (userInfoResult)
        {
            case GetDefaultOrSpecifiedUserCredentialsResult.MissingUserName:
                LogError("You need to provide a user name (you can use \"+\" instead to indicate that you would like to delete the GarmeVan user). Your user name might not be accepted by GarmeVan due to technical limitations.");
                return CommandReturnCode.ParsingError;
            case GetDefaultOrSpecifiedUserCredentialsResult.MissingPassword:
                LogError("You need to provide a password");
                return CommandReturnCode.ParsingError;
            case GetDefaultOrSpecifiedUserCredentialsResult.MissingGarmeVanUser:
                LogError(
                    "No GarmeVan user exists to delete. You did not provide a user name and so the GarmeVan user should be deleted, but there is no valid GarmeVan user");
                return CommandReturnCode.UnableToDeleteUser;
        }

        LogInfo($"Checking if user '{userToDelete}' exists");
        var exists = false;
        try
        {
            // A failure while checking existence aborts before any deletion or settings change.
            exists = await UsersService.UserExists(userToDelete).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            LogError($"Error while checking if user '{userToDelete}' exists.");
            LogError(ex.ToString());
            return CommandReturnCode.UnableToDeleteUser;
        }

        if (exists)
        {
            try
            {
                await UsersService.DeleteUser(userToDelete, true).ConfigureAwait(false);

            }
            catch (Exception ex)
            {
                LogError($"Error while trying to delete user '{userToDelete}' from the system, which is expected to exist.");
                LogError(ex.ToString());
                return CommandReturnCode.UnableToDeleteUser;
            }
        }

        // removing user from the service settings if needed
        bool hasBeenReverted = false;

        try
        {
            // Settings are cleaned up even when the account no longer exists, so references to an
            // already-removed user still get cleared. hasBeenReverted records whether either
            // setting was changed.
            if (userToDelete.IsSameUser(SystemService.GarmeVanUserCredentials))
            {
                // Removing the configured GarmeVan user settings
                SystemService.GarmeVanUserCredentials = null;
                hasBeenReverted = true;
            }

            // revert autologon settings only if the account has been set on it
            if (userToDelete.IsSameUser(SystemService.AutoLogonUserCredentials))
            {
                SystemService.DisableAutoLogon();
                hasBeenReverted = true;
            }
        }
        catch (Exception ex)
        {
            LogError($"Error while trying to delete user '{userToDelete}' from GarmeVan settings.");
            LogError(ex.ToString());
            return CommandReturnCode.UnableToDeleteUser;
        }

        // There are three outcomes: the user was neither present nor referenced; the user was only
        // referenced in settings; or the account existed and was deleted. Every path reaches Ok.
        if (!hasBeenReverted && !exists)
        {
            LogInfo($"User '{userToDelete}' was not deleted as it does not exist neither existed on GarmeVan parameters");
        }
        else if (hasBeenReverted && !exists)
        {
            LogInfo(
                $"User '{userToDelete}' does not exist, exists as not found in GarmeVan parameters. GarmeVan parameters have been updated (overriden).");
        }
        else if (exists)
        {
            LogInfo($"User '{userToDelete}' successfuly deleted");
        }

        return CommandReturnCode.Ok;
    }
}
