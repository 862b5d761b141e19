/*
 * Turns a user's raw deployment packages into IUwpPackage objects with name, family name and logo,
 * then keeps only those whose logo has a file path. The list method works lazily over main-type
 * packages, so logos are extracted again on each enumeration. The single lookup returns null when
 * the raw package is absent or fails validation.
 */
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace GarmeVan.Uwp
{
    public class UwpPackageScanner : DeploymentManagerPackageScanner, IUwpPackageScanner
    {
        public override IEnumerable<IUwpPackage> GetPackagesForUser(string userSid)
        {
            return GetRawPackagesForUser(userSid, PackageTypes.Main).Select(package => CreateUwpPackageFromRawPackage(
                package, userSid
            )).Where(IsValidPackage);
        }

        public override IUwpPackage GetPackageForUser(string userSid, string familyName)
        {
            var rawPackage = GetRawPackageForUser(userSid, familyName);
            if (rawPackage == null)
            {
                return null;
            }
            var package = CreateUwpPackageFromRawPackage(rawPackage, userSid);
            return IsValidPackage(package) ? package : null;
        }

        private static IUwpPackage CreateUwpPackageFromRawPackage(Package rawPackage, string userSid)
        {
            var id = rawPackage.Id;
            var logo = UwpLogoExtractor.GetLogoForUser(id, userSid, 64, false);
            return new UwpPackage(id.Name, id.FamilyName, logo);
        }

        private static bool IsValidPackage(IUwpPackage arg)
        {
            // Packages without a logo file are dropped, so callers never get a null Logo or
            // FilePath.
            return arg.Logo != null && arg.Logo.FilePath != null;
        }
    }
}
