/*
 * Turns an application, given as an executable path or a store package name, into a PNG data URI
 * for its icon. Each result is cached in memory by kind, location, size and dark-logo preference.
 * Executables are passed to the injected IFileIcon. Packages are looked up for the current Windows
 * user, and their logo file is scaled to a square of the preferred size and encoded. When a
 * package has no usable logo file, IFileIcon is asked for a fixed fallback name instead, and the
 * Logo methods also return the logo's background color.
 */
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.FileSystem;
using GarmeVan.Uwp;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;

namespace GarmeVan.Modules.FileSystem
{
    public class ApplicationIcon : IApplicationIcon
    {
        private readonly IFileIcon fileIcon;
        /// <summary>
        /// Maps cache keys to data URIs for the life of the instance and is never pruned, so a
        /// changed icon on disk is not picked up again for the same key.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> cache = new ConcurrentDictionary<string, string>();

        public ApplicationIcon(IFileIcon fileIcon)
        {
            this.fileIcon = fileIcon;
        }

        public string GetDataUriFromUwpPackageOrFile(string uwpPackageOrFileName, ApplicationIconExtractionSettings settings)
        {
            // Any slash or backslash marks a file path, so C:\Apps\tool.exe is handled as an
            // executable and a bare name such as MyApp_1a2b3c as a package name.
            var applicationKind = uwpPackageOrFileName.Contains('\\') || uwpPackageOrFileName.Contains('/') ? ApplicationKind.Executable : ApplicationKind.Uwp;
            return GetIconFromCacheOrFile(uwpPackageOrFileName, settings, applicationKind);
        }

        public string GetDataUri(ApplicationConfig applicationConfig, ApplicationIconExtractionSettings settings)
        {
            var startParams = applicationConfig.StartParameters;

            string fileLocation = null;
            switch (startParams.Kind)
            {
                case ApplicationKind.Executable:
                    fileLocation = startParams.Executable.FilePath;
                    break;
                case ApplicationKind.Uwp:
                    // Uses the package name and falls back to the family name when Name is null.
                    fileLocation = startParams.Uwp.PackageName.Name ?? startParams.Uwp.PackageName.FamilyName;
                    break;
                default:
                    throw new InvalidOperationException("Unsupported application kind " + startParams.Kind + " for application config ");
            }
            return GetIconFromCacheOrFile(fileLocation, settings, startParams.Kind);
        }

        private string GetIconFromCacheOrFile(string applicationFileLocation, ApplicationIconExtractionSettings settings, ApplicationKind kind)
        {
            // For example "Executable:C:\Apps\tool.exe:48:False". Size and dark flag are in the
            // key because they change the image produced.
            var key = $"{kind}:{applicationFileLocation}:{settings.PreferedSize}:{settings.PreferDarkLogo}";

            if (cache.TryGetValue(key, out string icon))
            {
                return icon;
            }

            switch (kind)
            {
                case ApplicationKind.Executable:
                    icon = GetExecutableIcon(applicationFileLocation, settings);
                    break;
                case ApplicationKind.Uwp:
                    icon = GetUwpIcon(applicationFileLocation, settings);
                    break;
            }

            // TryAdd keeps the first stored value if two callers computed the same key at once;
            // each caller still returns the value it computed.
            cache.TryAdd(key, icon);

            return icon;
        }

        /// <summary>
        /// Extracts icon from file.
        /// </summary>
        /// <param name="filePath">The executable file path</param>
        /// <returns>Data-Url consisting of base64-encoded icon</returns>
        private string GetExecutableIcon(string filePath, ApplicationIconExtractionSettings settings)
        {
            return fileIcon.GetDataUri(filePath, settings);
        }

        private string GetUwpIcon(string packageName, ApplicationIconExtractionSettings settings)
        {
            // The SID of the process user selects whose installed package and logo are used.
            string sid;
            using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
            {
                sid = identity.User.Value;
            }

            var manager = new global::Windows.Management.Deployment.PackageManager();
            // The short name is expanded to a full package name because FindPackageForUser takes a
            // full name.
            var fname = NativeUWPMethods.GetFullPackageName(packageName, manager);
            var package = manager.FindPackageForUser(sid, fname);

            return GetUWPDataUri(package, sid, settings);
        }

        public string GetUWPDataUri(global::Windows.ApplicationModel.Package package, string userSid, ApplicationIconExtractionSettings settings)
        {
            string _ = Path.Combine(package.InstalledLocation.Path, "Assets");

            var path = UwpLogoExtractor.GetLogoFilePathForUser(package.Id, userSid, settings.PreferedSize, settings.PreferDarkLogo);

            if (!string.IsNullOrEmpty(path))
            {
                if (System.IO.File.Exists(path))
                {
                    // The logo is loaded and scaled only when the extractor reports a path that
                    // exists; otherwise the fixed-name fallback below is returned.
                    using (var source = System.Drawing.Image.FromFile(path))
                    using (var resized = ResizeImage(source, settings.PreferedSize, settings.PreferedSize))
                    {
                        return CreateDataUri(resized);
                    }
                }
            }
            return fileIcon.GetDataUri(@"GarmeVan", settings);
        }

        public Logo GetUWPLogo(global::Windows.ApplicationModel.Package package, string userSid, ApplicationIconExtractionSettings settings)
        {
            // Falls back only when no logo file is usable. The fallback still carries a background
            // color from a second extractor call, which is null when the extractor returns
            // nothing.
            var logo = GetUWPLogoWithoutFallback(package, userSid, settings);
            if (logo != null)
            {
                return logo;
            }
            var garmevanIcon = fileIcon.GetDataUri(@"GarmeVan", settings);

            var bgColor = UwpLogoExtractor.GetLogoForUser(package.Id, userSid, settings.PreferedSize, settings.PreferDarkLogo)?.BackgroundColor;

            return new Logo
            {
                BackgroundColor = bgColor,
                FilePath = garmevanIcon
            };
        }

        /// <summary>
        /// Returns null rather than a fallback when the extractor gives no path or the file is
        /// missing, so GetUWPLogo can choose the fallback.
        /// </summary>
        public Logo GetUWPLogoWithoutFallback(global::Windows.ApplicationModel.Package package, string userSid, ApplicationIconExtractionSettings settings)
        {
            string _ = Path.Combine(package.InstalledLocation.Path, "Assets");

            var logo = UwpLogoExtractor.GetLogoForUser(package.Id, userSid, settings.PreferedSize, settings.PreferDarkLogo);
            var path = logo?.FilePath;

            if (!string.IsNullOrEmpty(path))
            {
                if (System.IO.File.Exists(path))
                {
                    string dataUri;
                    using (var source = System.Drawing.Image.FromFile(path))
                    using (var resized = ResizeImage(source, settings.PreferedSize, settings.PreferedSize))
                    {
                        dataUri = CreateDataUri(resized);
                    }
                    return new Logo
                    {
                        BackgroundColor = logo.BackgroundColor,
                        FilePath = dataUri
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Scales to exactly width by height without keeping the aspect ratio, so a 150x100 logo at
        /// size 48 becomes 48x48. SourceCopy writes source pixels, alpha included, instead of
        /// blending them over the blank bitmap. The mirrored wrap mode keeps the bicubic filter
        /// from sampling transparent pixels beyond the edges. The caller owns the returned bitmap.
        /// </summary>
        private static System.Drawing.Bitmap ResizeImage(System.Drawing.Image imgToResize, int width, int height)
        {
            var destRect = new System.Drawing.Rectangle(0, 0, width, height);
            var destImage = new System.Drawing.Bitmap(width, height);

            destImage.SetResolution(imgToResize.HorizontalResolution, imgToResize.VerticalResolution);

            using (var graphics = System.Drawing.Graphics.FromImage(destImage))
            {
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(imgToResize, destRect, 0, 0, imgToResize.Width, imgToResize.Height, System.Drawing.GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }

        /// <summary>
        /// Always encodes as PNG so the prefix matches the bytes. The whole image is written to the
        /// stream before ToArray reads it.
        /// </summary>
        private static string CreateDataUri(System.Drawing.Bitmap image)
        {
            using (var imageStream = new MemoryStream())
            {
                image.Save(imageStream, System.Drawing.Imaging.ImageFormat.Png);
                var dataUri = @"data:image/png;base64," + Convert.ToBase64String(imageStream.ToArray());
                return dataUri;
            }
        }
    }
}
