using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GarmeVan.Uwp
{
    public static partial class UwpLogoExtractor
    {
        static UwpLogoExtractor()
        {
            // the target sizes a package may ship its logo in
            LogoSizes = new[] { 16, 20, 24, 30, 32, 36, 40, 48, 60, 64, 72, 80, 96, 256 };
        }

        // The first existing file for 'fileNamePattern' in 'directoryPath'. A pattern ending in "targetsize-" before its
        // extension gets a size put in: 'targetSize' first, then the other LogoSizes, nearest first.
        private static string GetLogoFilePath(string directoryPath, string fileNamePattern, int targetSize)
        {
            var extension = Path.GetExtension(fileNamePattern);
            var stem = fileNamePattern.Substring(0, fileNamePattern.Length - extension.Length);
            if (!stem.EndsWith("targetsize-"))
            {
                var path = Path.Combine(directoryPath, fileNamePattern);
                return File.Exists(path) ? path : null;
            }

            return new[] { targetSize }.Concat(LogoSizes.OrderBy(s => Math.Abs(s - targetSize)))
                .Select(s => Path.Combine(directoryPath, stem + s + extension))
                .FirstOrDefault(File.Exists);
        }

        // The logo the uap VisualElements name in their Square44x44Logo attribute, in the variant nearest to 'size'.
        private static string GetLogoFileFromUapThreeElement(string packageLocation, int size, string uapNamespace, string appId, XElement visualElements)
        {
            var logo = visualElements.Attribute("Square44x44Logo")?.Value;
            if (string.IsNullOrEmpty(logo))
                return null;

            var directoryPath = Path.Combine(packageLocation, Path.GetDirectoryName(logo));
            return GetLogoFilePath(directoryPath, Path.GetFileNameWithoutExtension(logo), Path.GetExtension(logo), size, false);
        }
    }
}
