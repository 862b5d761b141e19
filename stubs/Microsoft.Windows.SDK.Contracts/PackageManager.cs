// Stand-in for Windows.Management.Deployment.PackageManager and Windows.ApplicationModel.Package (WinRT, Windows SDK
// contracts; the Windows package manager is a host and is not rebuilt). No packages are installed here: the
// stand-in lists those put in PackageManager.StandInPackages (empty by default, a valid machine), for every user.
using System.Collections.Generic;
using System.Linq;

namespace Windows.Management.Deployment
{
    using Windows.ApplicationModel;

    public enum PackageTypes
    {
        None = 0,
        Main = 1
    }

    public class PackageManager
    {
        /// <summary>The packages of this stand-in (all of type Main).</summary>
        public static readonly List<Package> StandInPackages = new List<Package>();

        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            return StandInPackages.ToArray();
        }

        public IEnumerable<Package> FindPackagesForUser(string userSecurityId, string packageFamilyName)
        {
            return FindPackagesForUser(userSecurityId).Where(p => p.Id.FamilyName == packageFamilyName);
        }

        public IEnumerable<Package> FindPackagesForUserWithPackageTypes(string userSecurityId, PackageTypes packageTypes)
        {
            return (packageTypes & PackageTypes.Main) != 0 ? FindPackagesForUser(userSecurityId) : Enumerable.Empty<Package>();
        }

        /// <summary>The package of that full name, or null.</summary>
        public Package FindPackageForUser(string userSecurityId, string packageFullName)
        {
            return FindPackagesForUser(userSecurityId).FirstOrDefault(p => p.Id.FullName == packageFullName);
        }
    }
}

namespace Windows.ApplicationModel
{
    using Windows.ApplicationModel.Core;
    using Windows.Storage;

    public class PackageId
    {
        public PackageId(string name, string familyName, string fullName)
        {
            Name = name;
            FamilyName = familyName;
            FullName = fullName;
        }

        public string Name { get; }
        public string FamilyName { get; }
        public string FullName { get; }
    }

    public class Package
    {
        private readonly AppListEntry[] _entries;

        public Package(PackageId id, string installedPath, params string[] appUserModelIds)
        {
            Id = id;
            InstalledLocation = new StorageFolder(installedPath);
            _entries = appUserModelIds.Select(a => new AppListEntry(a)).ToArray();
        }

        public PackageId Id { get; }

        public StorageFolder InstalledLocation { get; }

        public bool IsFramework { get; set; }

        public bool IsResourcePackage { get; set; }

        public IReadOnlyList<AppListEntry> GetAppListEntries()
        {
            return _entries;
        }
    }
}

namespace Windows.ApplicationModel.Core
{
    public class AppListEntry
    {
        public AppListEntry(string appUserModelId)
        {
            AppUserModelId = appUserModelId;
        }

        public string AppUserModelId { get; }
    }
}

namespace Windows.Storage
{
    public class StorageFolder
    {
        public StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
