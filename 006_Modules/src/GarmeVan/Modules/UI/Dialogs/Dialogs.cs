/*
 * Builds dialogs through the DryIoc container, tracks each live one in a list guarded by one lock,
 * and finds them by id or by type. Create and Add register a dialog and raise Created. When the
 * dialog's Removed fires, it is taken off the list and Closed is raised. The message-box helpers
 * fill in MessageBoxSettings, pass them to CreateMessageBox, and either show the result or, for
 * the certificate check, hand it back unshown.
 */
using System.Collections.Generic;
using System.Linq;
using DryIoc;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Printers;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.UI;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.UI.Dialogs.Base;
using GarmeVan.Configuration;
using GarmeVan.Modules.UI.Dialogs.Electron;

namespace GarmeVan.Modules.UI.Dialogs
{
  public partial class Dialogs : IDialogs
  {
    private readonly GarmeVanConfig _config;
    private readonly Container _container;
    private readonly ILocalization _localization;

    /// <summary>
    /// Holds the dialogs created here that have not yet raised Removed; read and change it only
    /// while holding _dialogsLock.
    /// </summary>
    private readonly List<IDialog> _dialogs = new List<IDialog>();

    private readonly object _dialogsLock = new object();


    public Dialogs(Container container, GarmeVanConfig config, ILocalization localization, ITheme theme)
    {
      _localization = localization;
      _container = container;
      _config = config;
    }


    public event DialogEventHandler Created;
    public event DialogEventHandler Closed;

    public IDialog FindById(string id)
    {
      // Returns the first dialog in creation order whose Id matches, or null if none does.
      lock (_dialogsLock)
        return _dialogs.FirstOrDefault(a => a.Id == id);
    }

    public void ShowForbidden(string message, string details)
    {
      var messageBoxSettings = new MessageBoxSettings
      {
        Title = "GarmeVan",
        Message = message,
        Details = details,
        Buttons = MessageBoxButtons.Ok,
        Icon = MessageBoxIcon.Error
      };
      var dialog = CreateMessageBox(messageBoxSettings);
      dialog.Show();
    }

    public void ShowWindowBlocked(string windowTitle)
    {
      var messageBoxSettings = new MessageBoxSettings
      {
        Title = "GarmeVan",
        Details = "Click to continue",
        Message = windowTitle,
        Buttons = MessageBoxButtons.Ok,
        Icon = MessageBoxIcon.Forbidden
      };

      var dialog = CreateMessageBox(messageBoxSettings);
      dialog.Show();
    }

    public void ShowPrinterErrorStates(IPrinter printer, PrintQueueStatus errorStatus)
    {
      var details = string.Empty;
      // Visits each flag set in errorStatus; None is skipped because (errorStatus & None) == None
      // holds for every value.
      foreach (var status in System.Enum.GetValues(typeof(PrintQueueStatus)).Cast<PrintQueueStatus>()
                 .Where(a => a != PrintQueueStatus.None && (errorStatus & a) == a))
      {
        var statusName = $"LocalizableStrings_RequestStatus_{status}";
        // Looks up a text for each flag and falls back to the enum name when none is found, so two
        // set flags give "TextA, TextB".
        var statusValue = _localization.GetString(statusName, new GetStringOptions() { IgnoreCase = true }) ?? status.ToString();
        if (details.Length > 0)
          details += ", " + statusValue;
        else
          details += statusValue;
      }


      // The printer name and the joined flag texts travel in AdditionalSettings, and the box
      // closes itself after 30 seconds.
      var messageBoxSettings = new MessageBoxSettings
      {
        Title = "@LocalizableStrings_Printing_Error_Title",
        Message = "@LocalizableStrings_Printing_Error_Message",
        Buttons = MessageBoxButtons.Ok,
        Icon = MessageBoxIcon.Information,
        AdditionalSettings = new Dictionary<string, string>()
        {
          ["printerName"] = printer.Name,
          ["details"] = details
        },
        TopMost = true,
        AutomaticCloseTimeoutInSeconds = 30
      };

      var dialog = CreateMessageBox(messageBoxSettings);
      dialog.Show();
    }

    public INoResultDialog FindScreenReaderIntroductions()
    {
      // FindDialog takes the same lock again, which works because C# locks are reentrant on the
      // same thread.
      lock (_dialogsLock)
        return FindDialog<ScreenReaderIntroductions>();
    }

    public void ShowTestDialog()
    {
    }

    public IDialog Current { get; }

    /// <summary>
    /// The box is returned without being shown, so the caller can show it and read the Yes/No
    /// answer.
    /// </summary>
    public IMessageBox CreateCertificateErrorDialog(string host, string error)
    {
      var data = new MessageBoxSettings
      {
        Title = "GarmeVan",
        Message = "SSL-Check the security certificate of the SSL / https-connection",
        Details = "\"" + host + "\": " + error,
        Buttons = MessageBoxButtons.Yes | MessageBoxButtons.No,
        Icon = MessageBoxIcon.Error,
        TopMost = true,
        AutomaticCloseTimeoutInSeconds = 30,
        YesButtonStringReplacement = "@SKConfigEdit_Ignore_Invalid_Certificates",
        NoButtonStringReplacement = "@SKBAppCommon_Msg_PasswordPageQuestionNo"
      };

      var dialog = CreateMessageBox(data);
      return dialog;
    }

    private TDialog Create<TDialog, TDialogSettings>(TDialogSettings settings) where TDialog : IDialog
    {
      // Builds a new TDialog and supplies the given settings object to any constructor parameter
      // of type TDialogSettings, then registers it.
      var dialog = _container.New<TDialog>(Made.Of(parameters: Parameters.Of.Type<TDialogSettings>(b => settings)),
        registrySharing: RegistrySharing.CloneButKeepCache);
      Add(dialog);
      return dialog;
    }

    private TDialog Create<TDialog>() where TDialog : IDialog
    {
      var dialog = _container.New<TDialog>(registrySharing: RegistrySharing.CloneButKeepCache);
      Add(dialog);

      return dialog;
    }

    private void Add(IDialog dialog)
    {
      lock (_dialogsLock)
      {
        _dialogs.Add(dialog);
        // The handler captures this dialog, so each dialog removes only itself from the list
        // before Closed is raised.
        dialog.Removed += a =>
        {
          lock (_dialogsLock)
          {
            _dialogs.Remove(dialog);
            Closed?.Invoke(dialog);
          }
        };
        // Created, like Closed, is raised while the lock is held, so handlers run inside it.
        Created?.Invoke(dialog);
      }
    }

    public TDialog FindDialog<TDialog>() where TDialog : IDialog
    {
      lock (_dialogsLock)
        return (TDialog)_dialogs.FirstOrDefault(a => a is TDialog);
    }
  }
}
