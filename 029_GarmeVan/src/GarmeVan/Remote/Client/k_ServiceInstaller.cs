/*
 * Applies and reverts the machine-wide settings the service needs, and is called from the
 * installer commands in Program. Adding runs in a fixed order: two firewall exceptions, then the
 * software Ctrl-Alt-Del policy bit, then an environment description. That description is loaded
 * from a loader config file beside the assembly, from the embedded default config, or from
 * hard-coded defaults. Its paths drive directory creation, with LocalSystem as the service user,
 * and the reset of the sync folder permissions. Removing deletes the same two firewall exceptions
 * and two registry values. Any step that throws stops the steps after it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using System.Xml.Serialization;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Networking;
using GarmeVan.Remote.Client.Properties;
using Microsoft.Win32;

namespace GarmeVan.Remote.Client
{
    /// <summary>
    /// installer class
    /// </summary>
    [SupportedOSPlatform("Windows")]
    public static class k_ServiceInstaller
    {
        /// <summary>
        /// Created in the static constructor under the "ServiceInstaller" category and shared by
        /// all members.
        /// </summary>
        private static readonly ILogger Log;

        public static void AddServiceSettings()
        {
            Log.Info("Adding firewall exceptions...");
            InstallFirewallExceptions();
            Log.Info("Allowing SAS generation (Ctrl-Alt-Del)...");
            AllowSoftwareSASGeneration();
            // Loaded after the firewall and policy steps because both directory steps that follow
            // read their paths from it.
            IProductEnvironmentDescription productEnvironmentDescription = LoadEnvironment();
            CreateDirectories(productEnvironmentDescription, new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null));
            Log.Info("Setting user access rights to the sync-folder...");
            SetSyncFolderRights(productEnvironmentDescription);
        }

        public static void RemoveServiceSettings()
        {
            // If a firewall removal throws, the exception leaves this method and CleanRegistry is
            // never reached.
            UninstallFirewallExceptions();
            CleanRegistry();
        }

        [SupportedOSPlatform("Windows")]
        internal static void CreateDirectories(IProductEnvironmentDescription env, SecurityIdentifier serviceUser)
        {
            FileHelper.CreateDirectoryWithFullControlForCurrentUserAndAdministrators(env.ProductConfigDirectory, serviceUser);
            // This is an ordinal string comparison, so paths that differ only in case or by a
            // trailing backslash count as different. CreateDirectory does nothing if the folder
            // already exists.
            if (env.ProductConfigDirectory != env.AppCommonDataDirectory)
            {
                Directory.CreateDirectory(env.AppCommonDataDirectory);
            }
        }

        /// <summary>
        /// Replaces the permissions of the Remote sync folder (ProgramData\GarmeVan RemoteClient\Sync):
        /// administrators get full control, users get modify access.
        /// </summary>
        [SupportedOSPlatform("Windows")]
        internal static void SetSyncFolderRights(IProductEnvironmentDescription environment)
        {
            // the main path is having variable "CommonDocuments" in the Remote folder hierarchy. CommonDocuments, in our case, is the ProgramData folder
            string syncPath = environment.ExpandPath("$(CommonDocuments)\\GarmeVan RemoteClient\\Sync");
            DirectoryInfo dirInfo = new DirectoryInfo(syncPath);

            // A missing sync folder is not created, so rights are reset only on a folder that
            // already exists.
            if (!dirInfo.Exists)
            {
                return;
            }

            // Create a new DirectorySecurity object without inherited rules.
            DirectorySecurity dSecurity = new DirectorySecurity();

            // With protection on and preserveInheritance false, rules inherited from parent
            // folders are dropped, so after SetAccessControl only the two rules below apply. Both
            // rules carry ObjectInherit and ContainerInherit, so they reach every file and
            // subfolder.
            dSecurity.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);

            // adding full access to the admins
            var administratorsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            dSecurity.AddAccessRule(new FileSystemAccessRule(
                administratorsSid, FileSystemRights.FullControl,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            // adding modify access to the users
            var usersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            dSecurity.AddAccessRule(new FileSystemAccessRule(
                usersSid, FileSystemRights.Modify,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                PropagationFlags.None,
                AccessControlType.Allow));

            // Set the new access settings.
            dirInfo.SetAccessControl(dSecurity);
        }

        private static IProductEnvironmentDescription LoadEnvironment()
        {
            ProductSettings productSettings;
            EnvironmentSettings environment;
            try
            {
                Assembly executingAssembly = typeof(k_ServiceInstaller).Assembly;
                // The override file sits beside the assembly with ".loader.config" appended to its
                // full file name, so Service.dll would look for Service.dll.loader.config. If that
                // file is absent, the XML in Resources.Loader_Config is parsed instead.
                string text = executingAssembly.Location + ".loader.config";
                XmlDocument configDocument = new XmlDocument();
                if (File.Exists(text))
                {
                    configDocument.Load(text);
                }
                else
                {
                    configDocument.LoadXml(Resources.Loader_Config);
                }
                XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(configDocument.NameTable);
                xmlNamespaceManager.AddNamespace("c", "http://schemas.dralevio.com/Pcf/LoaderConfig/2006");
                // Selects the Arguments element of the component whose Type attribute names
                // GarmeVan.Remote.Client.ProductComponent. The "c" prefix is bound above to the
                // loader config namespace, so elements in any other namespace do not match.
                XmlNode xmlNode = configDocument.DocumentElement?.SelectSingleNode("/c:Loader.config/c:Components/c:Component[@Type='GarmeVan.Remote.Client.ProductComponent, GarmeVan.Remote.Client.Windows']/c:Arguments", xmlNamespaceManager);
                if (xmlNode == null)
                {
                    // Thrown only to reach the catch below, which then switches to the default
                    // paths.
                    throw new Exception("No loader config found, using default directory paths");
                }
                using (XmlNodeReader xmlReader = new XmlNodeReader(xmlNode))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProductSettings));
                    // The Arguments node is read as the root element for XmlSerializer, so its
                    // shape must match what ProductSettings expects.
                    productSettings = (ProductSettings)xmlSerializer.Deserialize(xmlReader);
                }
                // A missing Environment is replaced by an empty EnvironmentSettings, so reading
                // its path properties at the end does not dereference null.
                if (productSettings.Environment == null)
                {
                    productSettings.Environment = new EnvironmentSettings();
                }
                if (productSettings.ProductInfo == null)
                {
                    productSettings.ProductInfo = new ProductInfoSettings();
                }
                environment = productSettings.Environment;
            }
            catch (Exception ex)
            {
                // Any failure, including malformed XML, the missing node or a deserialization
                // error, is written to both Trace and Log, and loading continues with defaults
                // instead of failing.
                Trace.TraceWarning(ex.ToString());
                Log.Warn(ex, ex.Message);
                productSettings = new ProductSettings();
                // The defaults use $(Name) tokens, the same form SetSyncFolderRights passes to
                // ExpandPath. They chain through each other: the config files lie in
                // ProductConfigDirectory, which is set to AppCommonDataDirectory.
                environment = (new EnvironmentSettings
                {
                    ProductDirectory = "$(ApplicationDirectory)",
                    ProductConfigDirectory = "$(AppCommonDataDirectory)",
                    ProductLicenseDirectory = "$(AppCommonDataDirectory)",
                    ProductMainConfigFilePath = "$(ProductConfigDirectory)\\RemoteClient.config",
                    ProductLocalConfigFilePath = "$(ProductConfigDirectory)\\RemoteClient.local.config"
                });
                productSettings.Environment = environment;
                productSettings.ProductInfo = (new ProductInfoSettings
                {
                    CompanyName = "DRALEVIO",
                    Name = "RemoteClient",
                    VersionString = "1.0"
                });
            }
            // The arguments are positional, so any change to the constructor's parameter order
            // must be mirrored here. The operating system is taken from the running machine.
            return new ProductEnvironmentDescription(WindowsOperatingSystem.GetForCurrentSystem(), productSettings.ProductInfo.CompanyName, productSettings.ProductInfo.Name, productSettings.ProductInfo.Version, environment.ProductDirectory, environment.ProductConfigDirectory, environment.ProductMainConfigFilePath, environment.ProductLocalConfigFilePath, environment.ProductLicenseDirectory, null);
        }

        [SupportedOSPlatform("Windows")]
        private static void InstallFirewallExceptions()
        {
            // These rule names must stay identical to the names removed in
            // UninstallFirewallExceptions, because removal there is by name only.
            IFirewallHelper firewallHelper = k_FirewallHelper.Create();
            string location = Assembly.GetExecutingAssembly().Location;
            string sessionMonitorFullPath = SiteRemoteClientTools.GetSessionMonitorFullPath();
            firewallHelper.AddException("RemoteClient", location);
            firewallHelper.AddException("GarmeVan RemoteClient SessionMonitor", sessionMonitorFullPath);
        }

        [SupportedOSPlatform("Windows")]
        private static void UninstallFirewallExceptions()
        {
            // Both removals are always attempted. If both fail, the second exception overwrites
            // the first and is the one rethrown.
            Exception ex = null;
            IFirewallHelper firewallHelper = k_FirewallHelper.Create();
            try
            {
                firewallHelper.RemoveException("GarmeVan RemoteClient SessionMonitor");
            }
            catch (Exception ex2)
            {
                ex = ex2;
            }
            try
            {
                firewallHelper.RemoveException("RemoteClient");
            }
            catch (Exception ex3)
            {
                ex = ex3;
            }
            if (ex != null)
            {
                throw ex;
            }
        }

        [SupportedOSPlatform("Windows")]
        private static void CleanRegistry()
        {
            try
            {
                // OpenSubKey returns null when the key is absent, and the null-conditional calls
                // then do nothing. Missing values are ignored and any other error is only logged,
                // so registry cleanup never fails the removal command.
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\DRALEVIO\\GarmeVan", writable: true))
                {
                    registryKey?.DeleteValue("LSID", throwOnMissingValue: false);
                    registryKey?.DeleteValue("RemoteClientContactPort", throwOnMissingValue: false);
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Error while cleaning registry");
            }
        }
        [SupportedOSPlatform("Windows")]
        private static void AllowSoftwareSASGeneration()
        {
            // Only Windows major version 6 or later is changed; on older systems the method
            // returns with nothing written.
            bool isVersion6OrLater = Environment.OSVersion.Version.Major >= 6;
            if (!isVersion6OrLater)
            {
                return;
            }
            
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\System", writable: true))
            {
                if (registryKey == null)
                {
                    // A missing policy key is not created, and the setting is left unchanged.
                    return;
                }
                // The value defaults to 0 when absent. Only the lowest bit is set and the other
                // bits are kept, so 0 becomes 1 and 2 becomes 3, while 1 or 3 are left unwritten.
                int softwareSASGeneration = (int)registryKey.GetValue("SoftwareSASGeneration", 0);
                if ((softwareSASGeneration & 1) == 0)
                {
                    registryKey.SetValue("SoftwareSASGeneration", softwareSASGeneration |= 1);
                }
            }
        }

        static k_ServiceInstaller()
        {
            Log = LoggerFactory.Default.Create("ServiceInstaller");
        }
    }

}
