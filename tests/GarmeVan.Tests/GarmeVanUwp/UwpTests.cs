using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GarmeVan.Uwp;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Windows.System.Diagnostics;
using Xunit;

namespace GarmeVan.Tests.GarmeVanUwp
{
    // Backslash paths of the manifests need MONO_IOMAP=all (set by .ci/run).
    public class UwpTests
    {
        const string Uap = "xmlns=\"http://schemas.microsoft.com/appx/manifest/foundation/windows10\" xmlns:uap=\"http://schemas.microsoft.com/appx/manifest/uap/windows10\"";
        static readonly string Dir = Folder("app", $"<Package {Uap}><Applications><Application Id=\"App\"><uap:VisualElements Square44x44Logo=\"Assets\\Square44x44Logo.png\" BackgroundColor=\"#0078D7\" /></Application></Applications></Package>",
            "Square44x44Logo.altform-unplated_targetsize-32.png");
        static readonly Package App = new Package(new PackageId("Contoso.App", "Contoso.App_8wekyb3d8bbwe", "Contoso.App_1.0.0.0_x64__8wekyb3d8bbwe"), Dir, "Contoso.App_8wekyb3d8bbwe!App");

        static UwpTests()
        {
            PackageManager.StandInPackages.Add(App);
            PackageManager.StandInPackages.Add(new Package(new PackageId("NoLogo", "NoLogo_1", "NoLogo_1.0_x64__1"), Folder("nologo", null, null)));
        }

        static string Folder(string name, string manifest, string asset)
        {
            var dir = Path.Combine(Path.GetTempPath(), "uwptests-" + name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Assets"));
            if (manifest != null)
                File.WriteAllText(Path.Combine(dir, "AppxManifest.xml"), manifest);
            if (asset != null)
                File.WriteAllText(Path.Combine(dir, "Assets", asset), "png");
            return dir;
        }

        [Fact]
        public void FindsTheLogoAndBackgroundInAPackageFolder()
        {
            Assert.Equal(Path.Combine(Dir, "Assets", "Square44x44Logo.altform-unplated_targetsize-32.png"), UwpLogoExtractor.GetLogoFilePathFromPackageLocation(Dir, 32, false));
            var color = UwpLogoExtractor.GetLogoBackgroundFromPackageLocation(Dir);
            Assert.Equal(new byte[] { 0x00, 0x78, 0xD7, 0xFF }, new[] { color.Red, color.Green, color.Blue, color.Alpha });
            Assert.Null(UwpLogoExtractor.GetLogoFromPackageLocation(Path.GetTempPath(), 32, false));
        }

        [Fact] // the nearest target size is taken when the asked one is missing; "unplated48x48Application" reads 48
        public void TakesTheNearestSizeOfAnUnplatedLogo()
        {
            var dir = Folder("uap5", "<Package xmlns=\"urn:m\" xmlns:uap5=\"http://schemas.microsoft.com/appx/manifest/uap/windows10/5\"><Applications><Application>"
                + "<Square44x44Logo><uap5:ResolutionQualifier><uap5:StyleOverride><uap5:Application>Assets\\None.png</uap5:Application></uap5:StyleOverride></uap5:ResolutionQualifier></Square44x44Logo>"
                + "<uap5:VisualElements unplated48x48Application=\"Assets\\Logo48.png\" /></Application></Applications></Package>",
                "Logo48.altform-unplated_targetsize-48.png");
            Assert.Equal(Path.Combine(dir, "Assets", "Logo48.altform-unplated_targetsize-48.png"), UwpLogoExtractor.GetLogoFilePathFromPackageLocation(dir, 32, false));
        }

        [Fact] // without an override logo the unplated logo of the uap5 VisualElements is taken
        public void TakesTheUnplatedLogoWhenNoOverrideIsGiven()
        {
            var dir = Folder("uap5-plain", "<Package xmlns=\"urn:m\" xmlns:uap5=\"http://schemas.microsoft.com/appx/manifest/uap/windows10/5\"><Applications><Application Id=\"App\">"
                + "<Square44x44Logo /><uap5:VisualElements unplated48x48Application=\"Assets\\Logo48.png\" /></Application></Applications></Package>",
                "Logo48.altform-unplated_targetsize-48.png");
            Assert.Equal(Path.Combine(dir, "Assets", "Logo48.altform-unplated_targetsize-48.png"), UwpLogoExtractor.GetLogoFilePathFromPackageLocation(dir, 32, false));
        }

        [Fact] // a package that declares no applications has no logo and no background
        public void APackageWithoutApplicationsHasNoLogo()
        {
            var dir = Folder("noapps", $"<Package {Uap}><Properties><DisplayName>Pack</DisplayName></Properties></Package>", null);
            Assert.Null(UwpLogoExtractor.GetLogoFromPackageLocation(dir, 32, false));
            Assert.Null(UwpLogoExtractor.GetLogoBackgroundFromPackageLocation(dir));
        }

        [Fact]
        public void FindsTheLogoOfAnInstalledPackage()
        {
            Assert.EndsWith("targetsize-32.png", UwpLogoExtractor.GetLogoFilePathForUser(App.Id, "S-1-5-21-1", 32, false));
        }

        [Fact] // an AUMID alone names no package
        public void RefusesAnAumidForAFullName()
        {
            Assert.Throws<NotSupportedException>(() => NativeUWPMethods.GetFullPackageName("Contoso.App_8wekyb3d8bbwe!App", NativeUWPMethods.UWPPackageIdentifierType.AppUserId));
        }

        [Fact]
        public void TerminatesTheProcessesOfAPackageByName()
        {
            using (var process = Process.Start("sleep", "30"))
            {
                ProcessDiagnosticInfo.StandInPackagedProcesses[(uint)process.Id] = App.Id.FamilyName;
                Assert.False(UwpPackageTerminator.TerminatePackage("NoLogo"));
                Assert.True(UwpPackageTerminator.TerminatePackage("Contoso.App"));
                Assert.True(process.WaitForExit(5000));
            }
        }

        [Fact] // a package that runs several processes ends with all of them
        public void TerminatesEveryProcessOfAPackage()
        {
            ProcessDiagnosticInfo.StandInPackagedProcesses.Clear();
            using (var first = Process.Start("sleep", "30"))
            using (var second = Process.Start("sleep", "30"))
            {
                ProcessDiagnosticInfo.StandInPackagedProcesses[(uint)first.Id] = App.Id.FamilyName;
                ProcessDiagnosticInfo.StandInPackagedProcesses[(uint)second.Id] = App.Id.FamilyName;
                Assert.True(UwpPackageTerminator.TerminatePackage("Contoso.App"));
                Assert.True(first.WaitForExit(5000));
                Assert.True(second.WaitForExit(5000));
            }
            ProcessDiagnosticInfo.StandInPackagedProcesses.Clear();
        }

        [Fact] // only packages with a logo are listed
        public void ListsThePackagesWithALogo()
        {
            var scanner = new UwpPackageScanner();
            Assert.Equal(new[] { "Contoso.App" }, scanner.GetPackagesForUser("S-1-5-21-1").Select(p => p.Name).ToArray());
            Assert.Null(scanner.GetPackageForUser("S-1-5-21-1", "NoLogo_1"));
        }
    }
}
