using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarmeVan.Modules.Contracts.FileSystem;
using GarmeVan.Uwp;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace GarmeVan.Startup;

/// <summary>
/// Encapsulates functionality for scanning and querying UWP packages installed on the system,
/// including filtering packages based on specific criteria and converting them to a custom
/// representation. This class relies on a provided application icon provider to obtain package logos.
/// </summary>
public sealed class LogoDataUriPackageScanner : DeploymentManagerPackageScanner, IUwpPackageScanner
{
    private readonly IApplicationIcon _applicationIconProvider;

    public LogoDataUriPackageScanner(PackageManager packageManager, IApplicationIcon applicationIconProvider) : base(
        packageManager)
    {
        _applicationIconProvider = applicationIconProvider;
    }

    /// <inheritdoc />
    public override IEnumerable<IUwpPackage> GetPackagesForUser(string userSid)
    {
        return GetRawPackagesForUser(userSid, PackageTypes.Main)
            .Where(IsCandidatePackage)
            .Where(package =>
                _applicationIconProvider.GetUWPLogoWithoutFallback(package, userSid,
                    new ApplicationIconExtractionSettings { PreferedSize = 64, PreferDarkLogo = false }) is not null)
            .Select(package => MapToUwpPackage(package, userSid));
    }

    /// <inheritdoc />
    public override IUwpPackage? GetPackageForUser(string userSid, string familyName)
    {
        var package = GetRawPackageForUser(userSid, familyName);

        if (package is null || !IsCandidatePackage(package))
        {
            return null;
        }

        return MapToUwpPackage(package, userSid);
    }

    /// <summary>
    /// Converts a <see cref="Package" /> object into an <see cref="IUwpPackage" /> object
    /// by extracting relevant information from the package and its associated resources.
    /// </summary>
    /// <param name="package">UWP Package to convert</param>
    /// <returns>The converted <see cref="IUwpPackage" /> object containing package details and logo information.</returns>
    private IUwpPackage MapToUwpPackage(Package package, string userSid)
    {
        var logo = _applicationIconProvider.GetUWPLogo(package, userSid,
            new ApplicationIconExtractionSettings { PreferedSize = 64, PreferDarkLogo = false });

        var index = package.Id.Name.LastIndexOf('.');
        return new UwpPackage(
            index == -1 ? package.Id.Name : package.Id.Name.Substring(index + 1),
            package.Id.FamilyName, logo);
    }

    private static bool IsCandidatePackage(Package package)
    {
        // Framework and Resource Packages are always invalid candidates
        if (package.IsFramework || package.IsResourcePackage)
        {
            return false;
        }

        try
        {
            return !package.InstalledLocation.Path.Contains("GarmeVan");
        }
        catch (IOException)
        {
            return false;
        }
    }
}
