/*
 * Creates a user account through UsersService and records it as the service's account. Execute
 * blocks on CreateUserAsync, which chooses the credentials, can skip creation when repairing an
 * existing user, and otherwise hands over to CreateUserImplAsync. That method creates the user,
 * stores the credentials in SystemService and, when asked, runs
 * ApplyDefaultSecuritySettingsCommand and returns its code. Failures are logged and returned as
 * UnableToCreateUser; only failures of the user service calls also show a message box, and only
 * when opts.Ui is set.
 */
using System.Threading.Tasks;
using System.Globalization;
using JsonRPC;
using GarmeVan.Common.StringTable;
using GarmeVan.SystemPatcher.Commands;
using GarmeVan.Common.User;
using StrRes = GarmeVan.SystemPatcher.Resources.Resources;
using System;
using System.IO;
using System.Windows.Forms;

class CreateUserCommand : ServiceCommandBase<CreateUserOptions>
{
    readonly ApplyDefaultSecuritySettingsCommand userCredentialsCommand;

    public CreateUserCommand( MessageClient client, ApplyDefaultSecuritySettingsCommand userCredentialsCommand ) : base( client )
    {
        this.userCredentialsCommand = userCredentialsCommand;
    }


    async Task<CommandReturnCode> CreateUserImplAsync( UserCredentials userCredentials, CreateUserOptions opts )
    {
        LogInfo( string.Format( StrRes.CreatingUser, userCredentials ) );

        try
        {
            await UsersService.CreateUser( userCredentials ).ConfigureAwait( false );
        }
        catch (Exception ex)
        {
            UnableToCreateUserMessageBox( userCredentials, opts, ex );
            return CommandReturnCode.UnableToCreateUser;
        }

        // Reached only after creation succeeded. A failure from here on, including one thrown by
        // the settings command, is logged without a message box. The credentials are stored even
        // when ApplyDefaultSettings is false.
        try
        {
            SystemService.GarmeVanUserCredentials = userCredentials;

            LogInfo( string.Format( StrRes.ApplyingGarmeVanServiceSettingToUserWithDomain, userCredentials ) );

            if ( opts.ApplyDefaultSettings )
            {
                return userCredentialsCommand.Execute( new UserCredentialsOptions
                {
                    UserName = userCredentials.UserName,
                    Domain = userCredentials.Domain,
                    Password = userCredentials.Password
                } );
            }
            else
            {
                return CommandReturnCode.Ok;
            }
        }
        catch (Exception ex)
        {
            LogError( string.Format( StrRes.UnableToConfigureUser, userCredentials ) );
            LogError( ex.ToString() );
            return CommandReturnCode.UnableToCreateUser;
        }
    }


    void UnableToCreateUserMessageBox( UserCredentials userCredentials, CreateUserOptions opts, Exception ex )
    {
        LogError( string.Format( StrRes.UnableToCreateUser, userCredentials ) );
        LogError( ex.ToString() );

        // The string table is loaded here from the application directory. A positive opts.Language
        // is taken as a culture identifier overriding the current culture's language; an invalid
        // one is ignored, keeping the current culture's language.
        if ( opts.Ui )
        {
            // init program manually and don't wait for JSONRPC init
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault( false );
            StringTable stringTable = new StringTable( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, StrRes.StringTable ) );
            stringTable.CurrentLocale = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            if ( opts.Language > 0 )
            {
                try
                {
                    CultureInfo cultureInfo = CultureInfo.GetCultureInfo( opts.Language );
                    stringTable.CurrentLocale = cultureInfo.TwoLetterISOLanguageName;
                }
                catch {}
            }
            string caption = stringTable.GetString( "DefaultCaptionError", null, true, false );

            MessageBoxPresenter.Show( string.Format( opts.FromInstaller ? stringTable.GetString( "ErrorCreatingUserInstaller", null, true, false ) : stringTable.GetString( "ErrorCreatingUser", null, true, false ), ex.Message ), caption, MessageBoxIcon.Hand, null );
        }
    }


    public override CommandReturnCode Execute( CreateUserOptions opts )
    {
        // Blocks the calling thread. The awaits inside use ConfigureAwait(false), so their
        // continuations do not need this thread, which under a UI synchronization context would
        // otherwise deadlock.
        return CreateUserAsync( opts ).GetAwaiter().GetResult();
    }

    async Task<CommandReturnCode> CreateUserAsync( CreateUserOptions opts )
    {
        // Without a user name, a fixed built-in account is used and opts.Password and opts.Domain
        // are ignored.
        UserCredentials userCredentials = opts.UserName == null ? new UserCredentials( "GarmeVanLOCAL", "GarmeVan*1", null ) : new UserCredentials( opts.UserName, opts.Password, opts.Domain );

        bool createUser = true;
        // Repair mode creates the user only when it is missing and returns Ok when it already
        // exists. Without RepairUser, creation is always attempted.
        if ( opts.RepairUser )
        {
            try
            {
                createUser = !await UsersService.UserExists( userCredentials ).ConfigureAwait( false );
            }
            catch (Exception ex)
            {
                UnableToCreateUserMessageBox( userCredentials, opts, ex );
                return CommandReturnCode.UnableToCreateUser;
            }
        }

        if ( createUser )
        {
            return await CreateUserImplAsync( userCredentials, opts ).ConfigureAwait(false);
        }

        return CommandReturnCode.Ok;
    }

}
