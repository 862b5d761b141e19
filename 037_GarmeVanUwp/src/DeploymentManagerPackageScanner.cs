using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace GarmeVan.Uwp
{
    /// <summary>Base of the package scanners: reads the packages of a user from the package manager.</summary>
    public abstract class DeploymentManagerPackageScanner
    {
        private readonly PackageManager _packageManager;

        protected DeploymentManagerPackageScanner() : this(new PackageManager())
        {
        }

        protected DeploymentManagerPackageScanner(PackageManager packageManager)
        {
            _packageManager = packageManager;
        }

        public abstract IEnumerable<IUwpPackage> GetPackagesForUser(string userSid);

        public abstract IUwpPackage GetPackageForUser(string userSid, string familyName);

        protected IEnumerable<Package> GetRawPackagesForUser(string userSid, PackageTypes types)
        {
            return _packageManager.FindPackagesForUserWithPackageTypes(userSid, types);
        }

        /// <returns>The package of that family, or null.</returns>
        protected Package GetRawPackageForUser(string userSid, string familyName)
        {
            return _packageManager.FindPackagesForUser(userSid, familyName).FirstOrDefault();
        }
    }
}
