/*
 * Shows an error message box with OK and Cancel for a print limit; closing with OK opens the print
 * job manager unless the limit kind is Unavailable.
 */
using DryIoc;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.UI.Dialogs.WPF;

internal sealed class PrintJobMessageBox : MessageBox
{
	private readonly IDialogs dialogs;
	private readonly PrintLimitInfo settings;

	public PrintJobMessageBox(IContainer container, IWindows windows, IDialogs _dialogs, ISessions sessions, GarmeVanConfig config, PrintLimitInfo _settings)
		: base(container, windows, sessions, config, getSettings(_settings))
	{
		settings = _settings;
		dialogs = _dialogs;
	}

	/// <summary>
	/// Static because it runs as a base-constructor argument, before any instance field is set.
	/// Jobs and Pages set the title, message and details, and add the limit as text under their own
	/// key. Unavailable sets only the title and message, and any other kind leaves the text unset.
	/// </summary>
	private static MessageBoxSettings getSettings(PrintLimitInfo input)
	{
		MessageBoxSettings messageBoxSettings = new MessageBoxSettings();
		messageBoxSettings.Buttons = MessageBoxButtons.Ok | MessageBoxButtons.Cancel;
		messageBoxSettings.Icon = MessageBoxIcon.Error;
		MessageBoxSettings result = messageBoxSettings;
		if (input.Type == PrintLimitKind.Jobs)
		{
			result.Title = StringResolver.GetString(-1889638530);
			result.Message = StringResolver.GetString(-1889638569);
			result.Details = StringResolver.GetString(-1889638517);
			result.AdditionalSettings.Add("PrintJobManagerLimit", input.Limit.ToString());
		}
		else if (input.Type == PrintLimitKind.Pages)
		{
			result.Title = StringResolver.GetString(-1889638463);
			result.Message = StringResolver.GetString(-1889639365);
			result.Details = StringResolver.GetString(-1889639320);
			result.AdditionalSettings.Add("PagesNum", input.Limit.ToString());
		}
		else if (input.Type == PrintLimitKind.Unavailable)
		{
			result.Title = StringResolver.GetString(-1889639253);
			result.Message = StringResolver.GetString(-1889639295);
		}
		return result;
	}

	protected override void OnClose(ref DialogCloseResult dialogResult)
	{
		if (dialogResult == DialogCloseResult.Ok && settings.Type != PrintLimitKind.Unavailable)
		{
			dialogs.ShowPrintJobManager();
		}
		// The base close runs in every case, after the optional manager dialog.
		base.OnClose(ref dialogResult);
	}
}
