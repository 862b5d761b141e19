/*
 * File manager dialog loaded from a fixed system page and bound to the default session.
 */
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Modules.UI.Dialogs.Base;

namespace GarmeVan.Modules.UI.Dialogs.Electron
{
  public class FileManager : NoResultDialog
  {
    public FileManager(ISessions sessions, GarmeVanConfig config) : base("__system/sk-filemanager", config)
    {
      BindToSession(sessions.Default);
    }
  }
}
