using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.StringTable;
using GarmeVan.Tests.Service;
using Xunit;

namespace GarmeVan.Tests.SystemPatcher
{
    // The patcher is run from its Main (verb -> service pipe -> handler -> exit code) against the service (004) as its
    // OnStart builds it on MessageServerNames.Service.
    [Collection("GarmeVan.Service pipe")]
    public class SystemPatcherTests
    {
        private static int Patcher(params string[] args) =>
            (int)typeof(CreateUserCommand).Assembly.GetType("Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { args });

        // registeroem writes the product's OEM associations into the associations file, unregisteroem takes them
        // out again. With its error paths: a password change reaches the service's account API (Windows accounts:
        // the host's edge) and fails there; a user without password fails before; a missing new password is a parsing
        // error.
        [Fact]
        public void VerbsRunTheirHandlersAgainstTheService()
        {
            using (var service = new ServiceFixture())
            {
                var entry = service.Resolve<IGarmeVanServiceApplicationEntry>();
                var file = (string)entry.GetType().GetField("associationsFilePath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(entry);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                File.WriteAllText(file, "<associations><association identifier=\".other\" progId=\"Other\" applicationName=\"Other\" /></associations>");

                Assert.Equal((int)CommandReturnCode.Ok, Patcher("registeroem"));
                Assert.True(XDocument.Load(file).Root.Elements("association").Count() > 1);
                Assert.Equal((int)CommandReturnCode.Ok, Patcher("unregisteroem"));
                Assert.Equal(new[] { ".other" }, XDocument.Load(file).Root.Elements("association").Select(e => (string)e.Attribute("identifier")));

                Assert.Equal((int)CommandReturnCode.UnableToChangePassword, Patcher("changepassword", "-u", "kiosk", "-p", "old", "-n", "new"));
                Assert.Equal((int)CommandReturnCode.UnableToChangePassword, Patcher("changepassword", "-u", "kiosk", "-n", "new"));
                Assert.Equal((int)CommandReturnCode.ParsingError, Patcher("changepassword", "-u", "kiosk"));
            }
        }

        // Every id the patcher's dialogs, progress and message boxes read has a text in the string table as
        // its commands load it (the file beside the exe, the current culture's language).
        [Fact]
        public void StringTableHasATextForEveryIdTheDialogsRead()
        {
            var table = new StringTable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GarmeVan.SystemPatcher.Resources.Resources.StringTable))
            {
                CurrentLocale = CultureInfo.CurrentCulture.TwoLetterISOLanguageName
            };
            var ids = new[]
            {
                "DefaultCaptionError", "ErrorCreatingUser", "ErrorCreatingUserInstaller", "obrigatorio.garmevan", "text.atencao",
                "ProfileAccess_Caption", "ProfileAccess_Repair", "FixBadCredentials_Caption", "FixBadCredentials_Text",
                "CurrentUserIsNoAdmin", "State_ApplySettings_RenameUser", "State_ApplySettings_ChangePassword", "DesireToContinue",
                "State_Settings_Applying_VisibilityDriveDone", "State_Settings_Applying_PublicAccessProgramsRemoved",
                "State_Settings_Applying_PublicAccessProgramsAdded", "State_Settings_Applying_PublicAccessRightsRemoved",
                "State_Settings_Applying_PublicAccessRightsAdded", "State_Settings_Applying_PublicAccessRightsChanged",
                "State_Settings_Applying_GroupPolicyRemoved", "State_Settings_Applying_GroupPolicyApplied",
                "Progress_ChangeUserName", "Progress_ChangePassword", "Progress_ApplySecuritySettings", "Progress_Finished",
                "Unable to perform operation, because a GarmeVan user is logged in.",
                "显示系统补丁程序的帮助，并且可以列出与应用程序交互所需的所有verb或command。",
            };
            Assert.Empty(ids.Where(id => string.IsNullOrEmpty(table.GetString(id))));
        }
    }
}
