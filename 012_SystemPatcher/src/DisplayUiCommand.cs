/*
 * Opens the main window with the command's services and a string table in the current culture's
 * language, and blocks until that window closes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using GarmeVan.Common.StringTable;
using GarmeVan.SystemPatcher;
using GarmeVan.SystemPatcher.Commands;
using StrRes = GarmeVan.SystemPatcher.Resources.Resources;


class DisplayUiCommand : ServiceCommandBase<DisplayUiOptions>
{
    public DisplayUiCommand(JsonRPC.MessageClient messageClient) : base(messageClient)
    {
    }

    public override CommandReturnCode Execute( DisplayUiOptions opts )
    {
        LogInfo( StrRes.CommandDisplayUi );

        // These WinForms settings must come before any window is created.
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault( false );

        var stringTable = new StringTable( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, StrRes.StringTable ) );
        stringTable.CurrentLocale = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

        // Application.Run returns only after the Main form closes, and Ok is returned whatever
        // happened in it.
        Application.Run( new Main( SystemService, UsersService, ApplicationEntryService, LoggerService, stringTable ) );
        return CommandReturnCode.Ok;
    }
}
