/*
 * Accessibility menu dialog that keeps placement settings and hides itself when the default
 * session ends. Its settings fall back to defaults tied to the work area when null is given. Each
 * assignment of settings raises SettingsChanged.
 */
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.UI.Dialogs.Base;

namespace GarmeVan.Modules.UI.Dialogs.Electron
{
  public class AccessibilityMenu : NoResultDialog, IAccessibilityMenuDialog
  {
    private readonly IAreas _areas;
    private AccessibilityMenuDialogSettings _settings;

    public AccessibilityMenu(GarmeVan.Modules.Contracts.Sessions.ISessions sessions, IAreas areas, GarmeVanConfig config, AccessibilityMenuDialogSettings settings) : base("LocalizableStrings_AccessibilityMenu_Title", config)
    {
      _areas = areas;
      Settings = settings;

      OnSessionCreated(sessions.Default);
    }

    private void OnSessionCreated(ISession session)
    {
      // Unsubscribes on Removed, so the session no longer calls Hide on a dialog that is gone.
      Removed += r =>
      {
        session.SessionEnding -= OnSessionEnding;
      };
      session.SessionEnding += OnSessionEnding;
    }

    private void OnSessionEnding()
    {
      Hide();
    }

    /// <summary>
    /// Default placement is anchored to the work area: it opens to the right, above or below.
    /// </summary>
    private AccessibilityMenuDialogSettings GetDefaultSettings() => new AccessibilityMenuDialogSettings
      {
        OpenerBounds = _areas.WorkArea.Bounds,
        HorizontalPlacement = new[] { MenuHorizontalPlacement.Right },
        VerticalPlacement = new[] { MenuVerticalPlacement.Top, MenuVerticalPlacement.Bottom }
      };

    public event AccessibilityMenuDialogSettingsChangedEventHandler SettingsChanged;

    public AccessibilityMenuDialogSettings Settings
    {
      get => _settings;
      internal set
      {
        // A null value is replaced with the defaults. During the constructor no one has subscribed
        // yet, so the event reaches nobody.
        _settings = value ?? GetDefaultSettings();

        SettingsChanged?.Invoke(_settings);
      }
    }
  }
  }
