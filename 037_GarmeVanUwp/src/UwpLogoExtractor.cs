/*
 * Finds the logo image file and tile background colour of an installed Windows app package by
 * reading its AppxManifest.xml. Each public entry point locates the manifest one of four ways:
 * from a package name resolved through NativeUWPMethods, from a PackageId and optional user SID,
 * from an install folder, or from raw manifest text. All of them funnel into
 * GetLogoFilePathFromManifest and GetLogoBackgroundFromManifest, which take the first logo
 * candidate file that resolves. UwpPackage is a separate read-only holder pairing a package's name
 * and family name with its Logo.
 */
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Xml.Linq;

namespace GarmeVan.Uwp
{
    public static partial class UwpLogoExtractor
    {
        private static readonly int[] LogoSizes;

        /// <summary>
        /// Resolves the name to a family name, then asks PackageManager for that family under the
        /// current process user's SID string. First() throws when no package matches, so an unknown
        /// name surfaces as an exception rather than a null Logo. The identity is disposed once the
        /// package has been found.
        /// </summary>
        public static Logo GetLogo(string packageName, int size, bool preferDarkLogo)
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                var pacman = new PackageManager();
                var resolvedPackageName = NativeUWPMethods.ResolvePackageFamilyName(packageName);
                var package = pacman.FindPackagesForUser(identity.User.Value, resolvedPackageName).First();
                return GetLogoFromPackage(package, size, preferDarkLogo);
            }
        }

        /// <summary>
        /// Delegates with a null SID in place of a user's SID.
        /// </summary>
        public static Logo GetLogoForCurrentUser(PackageId packageId, int size, bool preferDarkLogo)
        {
            return GetLogoForUser(packageId, null, size, preferDarkLogo);
        }

        public static Logo GetLogoForUser(PackageId packageId, string userSid, int size, bool preferDarkLogo)
        {
            var pacman = new PackageManager();
            // First() throws InvalidOperationException if the user has no package in this family.
            var package = pacman.FindPackagesForUser(userSid, packageId.FamilyName).First();
            return GetLogoFromPackage(package, size, preferDarkLogo);
        }

        /// <summary>
        /// Returns null when the folder has no AppxManifest.xml, and likewise when the manifest
        /// yields no logo path.
        /// </summary>
        public static Logo GetLogoFromPackageLocation(string packageLocation, int size, bool preferDarkLogo)
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                var manifestPath = Path.Combine(packageLocation, "AppxManifest.xml");
                if (File.Exists(manifestPath))
                {
                    using (var fs = File.OpenRead(manifestPath))
                        return GetLogoFromManifest(packageLocation, XDocument.Load(fs), size, preferDarkLogo);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The manifest is read from the package's installed folder, which also serves as the base
        /// for every relative asset path found in it.
        /// </summary>
        private static Logo GetLogoFromPackage(Package package, int size, bool preferDarkLogo)
        {
            var packagePath = package.InstalledLocation.Path;
            var manifestPath = Path.Combine(packagePath, "AppxManifest.xml");
            if (!File.Exists(manifestPath))
                return null;

            using (var fs = File.OpenRead(manifestPath))
                return GetLogoFromManifest(packagePath, XDocument.Load(fs), size, preferDarkLogo);
        }

        /// <summary>
        /// Parses the manifest from memory, and packageLocation is still needed to build and probe
        /// the image paths on disk.
        /// </summary>
        public static Logo GetLogoFromManifestString(string packageLocation, string manifestData, int size, bool preferDarkLogo)
        {
            return GetLogoFromManifest(packageLocation, XDocument.Parse(manifestData), size, preferDarkLogo);
        }

        /// <summary>
        /// Same lookup as GetLogo, but only the manifest's BackgroundColor attribute is read; no
        /// image files are probed.
        /// </summary>
        public static Color GetLogoBackground(string packageName)
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                var pacman = new PackageManager();
                var resolvedPackageName = NativeUWPMethods.ResolvePackageFamilyName(packageName);
                var package = pacman.FindPackagesForUser(identity.User.Value, resolvedPackageName).First();
                return GetLogoBackgroundFromPackage(package);
            }
        }

        public static Color GetLogoBackgroundForCurrentUser(PackageId packageId)
        {
            return GetLogoBackgroundForUser(packageId, null);
        }

        public static Color GetLogoBackgroundForUser(PackageId packageId, string userSid)
        {
            var pacman = new PackageManager();
            var package = pacman.FindPackagesForUser(userSid, packageId.FamilyName).First();
            return GetLogoBackgroundFromPackage(package);
        }

        /// <summary>
        /// Returns null when the folder holds no AppxManifest.xml.
        /// </summary>
        public static Color GetLogoBackgroundFromPackageLocation(string packageLocation)
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                var manifestPath = Path.Combine(packageLocation, "AppxManifest.xml");
                if (File.Exists(manifestPath))
                {
                    using (var fs = File.OpenRead(manifestPath))
                        return GetLogoBackgroundFromManifest(packageLocation, XDocument.Load(fs));
                }
                else
                {
                    return null;
                }
            }
        }

        private static Color GetLogoBackgroundFromPackage(Package package)
        {
            var packagePath = package.InstalledLocation.Path;
            var manifestPath = Path.Combine(packagePath, "AppxManifest.xml");
            if (!File.Exists(manifestPath))
                return null;

            using (var fs = File.OpenRead(manifestPath))
                return GetLogoBackgroundFromManifest(packagePath, XDocument.Load(fs));
        }

        public static Color GetLogoBackgroundFromManifestString(string packageLocation, string manifestData)
        {
            return GetLogoBackgroundFromManifest(packageLocation, XDocument.Parse(manifestData));
        }

        // Gets the file path of the logo from the UWP App package with the name
        // 'packageName'. The logo is optimized for the given 'size'. The logo has a dark- or bright-theme,
        // which is indicated by 'preferDarkLogo'.
        public static string GetLogoFilePath(string packageName, int size, bool preferDarkLogo)
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                var pacman = new PackageManager();
                var resolvedPackageName = NativeUWPMethods.ResolvePackageFamilyName(packageName);
                var package = pacman.FindPackagesForUser(identity.User.Value, resolvedPackageName).First();
                return GetLogoFilePathFromPackage(package, size, preferDarkLogo);
            }
        }

        public static string GetLogoFilePathForCurrentUser(PackageId packageId, int size, bool preferDarkLogo)
        {
            return GetLogoFilePathForUser(packageId, null, size, preferDarkLogo);
        }

        public static string GetLogoFilePathForUser(PackageId packageId, string userSid, int size, bool preferDarkLogo)
        {
            var pacman = new PackageManager();
            var package = pacman.FindPackagesForUser(userSid, packageId.FamilyName).First();
            return GetLogoFilePathFromPackage(package, size, preferDarkLogo);
        }

        public static string GetLogoFilePathFromPackageLocation(string packageLocation, int size, bool preferDarkLogo)
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                var manifestPath = Path.Combine(packageLocation, "AppxManifest.xml");
                if (File.Exists(manifestPath))
                {
                    using (var fs = File.OpenRead(manifestPath))
                        return GetLogoFilePathFromManifest(packageLocation, XDocument.Load(fs), size, preferDarkLogo);
                }
                else
                {
                    return null;
                }
            }
        }

        private static string GetLogoFilePathFromPackage(Package package, int size, bool preferDarkLogo)
        {
            var packagePath = package.InstalledLocation.Path;
            var manifestPath = Path.Combine(packagePath, "AppxManifest.xml");
            if (!File.Exists(manifestPath))
                return null;

            using (var fs = File.OpenRead(manifestPath))
                return GetLogoFilePathFromManifest(packagePath, XDocument.Load(fs), size, preferDarkLogo);
        }

        public static string GetLogoFilePathFromManifestString(string packageLocation, string manifestData, int size, bool preferDarkLogo)
        {
            return GetLogoFilePathFromManifest(packageLocation, XDocument.Parse(manifestData), size, preferDarkLogo);
        }

        /// <summary>
        /// The path is resolved first so that a package with no usable logo file yields null even
        /// when it declares a background colour. BackgroundColor may itself be null when the
        /// manifest has no BackgroundColor attribute.
        /// </summary>
        private static Logo GetLogoFromManifest(string packageLocation, XDocument manifest, int size, bool preferDarkLogo)
        {
            var logoPath = GetLogoFilePathFromManifest(packageLocation, manifest, size, preferDarkLogo);
            if (string.IsNullOrEmpty(logoPath))
            {
                return null;
            }

            var backgroundColor = GetLogoBackgroundFromManifest(packageLocation, manifest);
            return new Logo
            {
                FilePath = logoPath,
                BackgroundColor = backgroundColor,
            };
        }

        /// <summary>
        /// Prefers the uap5 VisualElements element and falls back to the plain uap one. Example:
        /// BackgroundColor="#0078D7" becomes Red 0, Green 120, Blue 215, Alpha 255; "transparent"
        /// gives Alpha 0.
        /// </summary>
        private static Color GetLogoBackgroundFromManifest(string packageLocation, XDocument manifest)
        {
            var uap5Namespace = "http://schemas.microsoft.com/appx/manifest/uap/windows10/5";
            var uapNamespace = "http://schemas.microsoft.com/appx/manifest/uap/windows10";
            // The root element must carry a default xmlns attribute; Value on a missing attribute
            // throws NullReferenceException.
            var manifestNamespace = manifest.Root.Attribute("xmlns").Value;

            // appx app element
            string appId = manifest.Root.Element(XName.Get("Applications", manifestNamespace))?.Element(XName.Get("Application", manifestNamespace))?.Value;

            var applicationElement = manifest.Root.Element(XName.Get("Applications", manifestNamespace))?.Element(XName.Get("Application", manifestNamespace));
            var visualElementsElement = applicationElement?.Element(XName.Get("VisualElements", uap5Namespace))
                ?? applicationElement?.Element(XName.Get("VisualElements", uapNamespace));
            var visualElementsColor = visualElementsElement?.Attribute(XName.Get("BackgroundColor"));

            // No VisualElements element or no BackgroundColor attribute yields null.
            if (visualElementsColor == null)
                return null;

            // ColorTranslator.FromHtml accepts #RRGGBB hex and named colours and throws on text it
            // cannot parse.
            var color = System.Drawing.ColorTranslator.FromHtml(visualElementsColor.Value);
            return new Color
            {
                Red = color.R,
                Green = color.G,
                Blue = color.B,
                Alpha = color.A,
            };
        }

        /// <summary>
        /// When the Application element has a Square44x44Logo child, resolution runs through three
        /// stages in order: the Square44x44Logo element itself, then the nearest sized attribute on
        /// VisualElements or OEM2, then a file named by appId directly under the package folder.
        /// Without that child, the uap VisualElements element is handed to
        /// GetLogoFileFromUapThreeElement, and null is returned if that element is absent too.
        /// </summary>
        private static string GetLogoFilePathFromManifest(string packageLocation, XDocument manifest, int size, bool preferDarkLogo)
        {
            var uap5Namespace = "http://schemas.microsoft.com/appx/manifest/uap/windows10/5";
            var uapNamespace = "http://schemas.microsoft.com/appx/manifest/uap/windows10";
            // Elements are looked up by their full namespaced name, so Applications and
            // Application must sit in the root's default namespace.
            var manifestNamespace = manifest.Root.Attribute("xmlns").Value;

            // appx app element
            string appId = manifest.Root.Element(XName.Get("Applications", manifestNamespace))?.Element(XName.Get("Application", manifestNamespace))?.Value;

            // Only the first Application element is considered, so a multi-app package is
            // represented by its first app's logo.
            var applicationElement = manifest.Root.Element(XName.Get("Applications", manifestNamespace))?.Element(XName.Get("Application", manifestNamespace));

            // get uap5 logo element
            var uap5LogoElement = applicationElement?.Element(XName.Get("Square44x44Logo", manifestNamespace));

            if (uap5LogoElement != null)
            {
                string possibleLogoPath = GetLogoFromUapFiveElement(packageLocation, size, preferDarkLogo, uap5Namespace, appId, uap5LogoElement);

                if (string.IsNullOrEmpty(possibleLogoPath))
                {
                    // get fallback uap5 logo element
                    var uap5FallbackLogoElement = applicationElement?.Element(XName.Get("VisualElements", uap5Namespace));
                    // OEM2 is searched only beneath the uap5 VisualElements element; if that
                    // element is null, both entries passed on are null and are skipped.
                    var oem2LogoElement = uap5FallbackLogoElement?.Element(XName.Get("OEM2", uap5Namespace));
                    possibleLogoPath = FindClosestLogoFile(packageLocation, size, preferDarkLogo, uap5Namespace, new[] { uap5FallbackLogoElement, oem2LogoElement });
                }

                if (string.IsNullOrEmpty(possibleLogoPath))
                {
                    // Path.Combine throws ArgumentNullException if appId is null here.
                    var fallbackPath = Path.Combine(packageLocation, appId);
                    if (File.Exists(fallbackPath))
                        possibleLogoPath = fallbackPath;
                }

                return possibleLogoPath;
            }

            // get uap logo element
            var uap3LogoElement = applicationElement?.Element(XName.Get("VisualElements", uapNamespace));
            if (uap3LogoElement == null)
                return null;

            // get preferred logo file
            return GetLogoFileFromUapThreeElement(packageLocation, size, uapNamespace, appId, uap3LogoElement);
        }

        /// <summary>
        /// Collects candidates from attributes named unplated&lt;N&gt;x&lt;M&gt;Application on
        /// every non-null element, tries them nearest-size first, and returns the first candidate
        /// for which a variant file is found, or null.
        /// </summary>
        private static string FindClosestLogoFile(string packageLocation, int size, bool preferDarkLogo, string namespaceName, XElement[] logoElements)
        {
            var list = new List<AssetEntry>();
            foreach (var element in logoElements)
            {
                if (element == null)
                    continue;

                list.AddRange(element.Attributes()
                    .Where(a => a.Name.LocalName.StartsWith("unplated") && a.Name.LocalName.EndsWith("Application"))
                    .Select(a =>
                    {
                        var name = a.Name.LocalName;
                        // Example: "unplated44x44Application" has its first x at index 10, so the
                        // length is 2 and Substring(8, 2) gives "44". A name with no x gives -9
                        // and is dropped.
                        var startIndex = name.IndexOf('x') - 8;
                        if (startIndex < 0)
                            return null;

                        name = name.Substring(8, startIndex);
                        // int.Parse throws FormatException if the text between "unplated" and the
                        // x is not a number.
                        return new AssetEntry { Size = int.Parse(name), Path = a.Value };
                    })
                    .Where(l => l != null));
            }

            // Example: for size 48, entries of 44 and 150 sort as 44 (distance 4) then 150
            // (distance 102). OrderBy is stable, so ties keep attribute order.
            list = list.OrderBy(l => Math.Abs(size - l.Size)).ToList();
            foreach (var assetEntry in list)
            {
                // The attribute value is relative to the package folder; a bare file name gives an
                // empty directory, so Path.Combine leaves the package folder unchanged.
                var directoryPath = Path.Combine(packageLocation, Path.GetDirectoryName(assetEntry.Path));
                var fileName = Path.GetFileNameWithoutExtension(assetEntry.Path);
                var extension = Path.GetExtension(assetEntry.Path);

                // The requested size, not the entry's Size, is passed on, so the entry only
                // decides which base file name is probed.
                string logoFilePath = GetLogoFilePath(directoryPath, fileName, extension, size, preferDarkLogo);
                if (!string.IsNullOrEmpty(logoFilePath))
                    return logoFilePath;
            }

            return null;
        }

        /// <summary>
        /// Takes the text of the first ResolutionQualifier/StyleOverride/Application descendant
        /// that is non-empty as the base image name. It then splits that name into folder, stem and
        /// extension and probes the variants built by the five-argument GetLogoFilePath.
        /// </summary>
        private static string GetLogoFromUapFiveElement(string packageLocation, int size, bool preferDarkLogo, string namespaceName, string appId, XElement uap5LogoElement)
        {
            string filename = null;

            // loop through override elements to find preferred filename
            foreach (var resolutionQualifierElement in uap5LogoElement.Elements(XName.Get("ResolutionQualifier", namespaceName)))
            {
                // The null-conditional operators let a qualifier without StyleOverride or
                // Application leave filename null, so the loop moves on to the next qualifier.
                var overrideElement = resolutionQualifierElement?.Element(XName.Get("StyleOverride", namespaceName));
                var filenameElement = overrideElement?.Element(XName.Get("Application", namespaceName));

                filename = filenameElement?.Value;

                if (!string.IsNullOrEmpty(filename))
                    break;
            }

            // use the given filename if no override is found
            if (string.IsNullOrEmpty(filename))
            {
                filename = appId;
            }

            // neither an override nor a given filename: there is no logo file to look for
            if (string.IsNullOrEmpty(filename))
                return null;

            // store filename with different scale elements
            var logoFileName = Path.GetFileNameWithoutExtension(filename);
            // Example: "Assets\\Logo.png" gives the folder packageLocation\\Assets, the stem
            // "Logo" and the extension ".png".
            var logoFolder = Path.Combine(packageLocation, Path.GetDirectoryName(filename));
            var logoFileExtension = Path.GetExtension(filename);

            return GetLogoFilePath(logoFolder, logoFileName, logoFileExtension, size, preferDarkLogo);
        }

        /// <summary>
        /// Builds seven candidate names from the stem and tries them in a fixed order through the
        /// three-argument overload; the first non-null result wins. Example with stem "Logo",
        /// extension ".png" and preferDarkLogo false: "Logo.altform-unplated_targetsize-.png"
        /// first, then "Logo_contrast-light_targetsize-.png", then "Logo.altform-unplated.png"
        /// inside the subfolder "altform-unplated_light".
        /// </summary>
        private static string GetLogoFilePath(string directoryPath, string fileName, string extension, int targetSize, bool preferDarkLogo)
        {
            // The dark or light choice selects both a subfolder name and the contrast suffixes
            // below. lightUnplated has a fixed light suffix whatever the preference.
            string altform = Path.Combine(directoryPath, "altform-unplated_" + (preferDarkLogo ? "dark" : "light"));
            string scale = fileName + ".altform-unplated_targetsize-" + extension;
            string contrast = fileName + "_contrast-" + (preferDarkLogo ? "dark" : "light") + "_targetsize-" + extension;
            string independent = fileName + "." + "altform-unplated_contrast-" + (preferDarkLogo ? "dark" : "light") + extension;
            string unplated = fileName + ".altform-unplated" + extension;
            string lightUnplated = fileName + ".altform-lightunplated" + extension;
            string contrastIndependent = fileName + "_contrast-" + (preferDarkLogo ? "dark" : "light") + extension;

            // Candidate order is the preference order, so reordering this chain changes which file
            // is returned when several variants exist.
            return GetLogoFilePath(directoryPath, scale, targetSize)
                ?? GetLogoFilePath(directoryPath, contrast, targetSize)
                ?? GetLogoFilePath(altform, unplated, targetSize)
                ?? GetLogoFilePath(directoryPath, independent, targetSize)
                ?? GetLogoFilePath(directoryPath, contrastIndependent, targetSize)
                ?? GetLogoFilePath(directoryPath, unplated, targetSize)
                ?? GetLogoFilePath(altform, lightUnplated, targetSize);
        }

        /// <summary>
        /// One sized logo candidate: Size is parsed from the attribute name and used only for
        /// ordering, and Path is the attribute's package-relative value.
        /// </summary>
        private sealed class AssetEntry
        {
            public int Size;
            public string Path;
        }
    }

    /// <summary>
    /// Immutable holder: all three values are set once in the constructor, and the Logo may be null
    /// when no logo was found.
    /// </summary>
    public class UwpPackage : IUwpPackage
    {
        public UwpPackage(string name, string familyName, Logo logo)
        {
            Name = name;
            FamilyName = familyName;
            Logo = logo;
        }

        public string Name { get; }
        public string FamilyName { get; }
        public Logo Logo { get; }
    }
}
