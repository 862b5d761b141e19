/*
 * Editable view model over one ExecutableAccess held by the base class. Path and Description read
 * and write straight through to that object's Path and Name. Name is derived from Path, so
 * "C:\Tools\app.exe" gives "app.exe".
 */
using System.IO;

namespace GarmeVan.SystemPatcher
{
    public sealed class CustomExecutableAccessViewModel : ExecutableAccessViewModelBase
    {
        public CustomExecutableAccessViewModel(GarmeVan.Common.Contracts.Service.ExecutableAccess executableAccess, GarmeVan.Common.StringTable.StringTable stringTable) : base(executableAccess, stringTable)
        {
        }

        public string Path
        {
            get
            {
                return executableAccess.Path;
            }
            set
            {
                executableAccess.Path = value;
            }
        }

        public string Name
        {
            get
            {
                return System.IO.Path.GetFileName(Path);
            }
        }

        public string Description
        {
            get
            {
                return executableAccess.Name;
            }
            set
            {
                executableAccess.Name = value;
            }
        }
    }
}
