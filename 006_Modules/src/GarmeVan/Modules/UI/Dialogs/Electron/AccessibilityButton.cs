using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Modules.UI.Dialogs.Base;

namespace GarmeVan.Modules.UI.Dialogs.Electron
{
  public class AccessibilityButton : NoResultDialog
  {
    public AccessibilityButton(ISessions sessions, GarmeVanConfig config) : base("usp-dialogs-accessibilitybutton", config)
    {
    }
  }
}
