/*
 * Checks whether the user whose credentials the system service holds is logged in, returning
 * GarmeVanUserIsLoggedIn if so and Ok otherwise, including when no credentials are stored. With
 * the Ui option set, it first shows a localized message box explaining why the operation cannot
 * proceed.
 */
using NLog;
using GarmeVan.SystemPatcher.Commands;
using System;
using System.ServiceProcess;
using CommandLine;

internal sealed class FailIfUserLoggedInCommand : ServiceCommandBase<FailWhenSkUserIsLoggedInOptions>
{
    public FailIfUserLoggedInCommand(JsonRPC.MessageClient messageClient) : base(messageClient)
    {
    }

    public override CommandReturnCode Execute(FailWhenSkUserIsLoggedInOptions options)
    {
        var credentials = SystemService.GarmeVanUserCredentials;

        // With no stored credentials there is no user to check, so the command succeeds.
        if (null == credentials)
        {
            return CommandReturnCode.Ok;
        }

        if (UsersService.CheckIsUserLoggedIn(credentials))
        {
            if (options.Ui)
            {
                // Both calls must run before the first window is created;
                // SetCompatibleTextRenderingDefault throws otherwise.
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
                var stringTable = new GarmeVan.Common.StringTable.StringTable(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GarmeVan.SystemPatcher.Resources.Resources.StringTable))
                {
                    CurrentLocale = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName
                };
                var caption = System.Windows.Forms.Application.ProductName;
                MessageBoxPresenter.Show(
                    stringTable.GetString("Unable to perform operation, because a GarmeVan user is logged in."),
                    caption,
                    System.Windows.Forms.MessageBoxIcon.Hand,
                    null);
            }

            return CommandReturnCode.GarmeVanUserIsLoggedIn;
        }

        return CommandReturnCode.Ok;
    }
}
