/*
 * Download manager dialog, preloaded and loaded from a fixed system page, whose visibility follows
 * the default session.
 */
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Modules.UI.Dialogs.Base;

namespace GarmeVan.Modules.UI.Dialogs.Electron
{
  public class DownloadManager : PreloadableDialog
  {
    public DownloadManager(ISessions sessions, GarmeVanConfig config) : base(sessions, config, "__system/sk-download")
    {
      BindVisibilityToSession(sessions.Default);
    }
  }
}
