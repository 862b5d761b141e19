namespace GarmeVan.Service
{
    /// <summary>Names the service writes and reads itself: registry values, LSA secret names and its perf-counter/event source.</summary>
    internal static class Constants
    {
        public const string GarmeVan = "GarmeVan";
        public const string GarmeVanUserKeyName = "GarmeVanUser";
        public const string GarmeVanDomainKeyName = "Domain";
        public const string StoreGarmeVanPasswordKeyName = "GarmeVanUserPassword";
        public const string AutomaticLogonUserKeyName = "AutomaticLogonUser";
        public const string AutomaticLogonDomainKeyName = "AutomaticLogonDomain";
        public const string StoreAutomaticLogonPasswordKeyName = "AutomaticLogonPassword";
    }

    internal static class Win32
    {
        /// <summary>HKLM subkey of the kiosk's machine settings (012 reads the kiosk user from it).</summary>
        public const string GarmeVanRegistryKey = @"SOFTWARE\GarmeVan";
    }

    internal static class Strings
    {
        public const string InvalidCredentials = "Invalid credentials. ";
        public const string UserWithNameAlreadyExists = "A user with this name already exists.";
        /// <summary>The domain of a local account: UserInfo keeps none.</summary>
        public const string Local = null;
        public const string LogPrefixThrowsExceptionFormat = "{0} throws exception: {1}";
        public const string NoSystemSecuritySettingsFoundForUser = "No system security settings found for the user.";
        public const string ProvidePasswordManualHint = " Please provide the password manually.";
    }

    internal static class ApplicationDataTypes
    {
        public const string Databases = "Databases";
        public const string UserPolicies = "UserPolicies";
        public const string SystemSecuritySettings = ".ssd";
        public const string ShortcutFileName = "GarmeVan.lnk";
        public const string ShortcutTargetFileName = "GarmeVan.exe";
        public const string ShortcutArguments = "";
    }

    internal static class AppSecurity
    {
        internal static class Policies
        {
            public const string SystemShellKey = @"Software\Microsoft\Windows\CurrentVersion\Policies\System";
            public const string SystemShellValue = "Shell";
            public const string RestrictAppOnly = @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";
            public const string DisallowRun = "DisallowRun";
            public const string FileAssociationKey = @"Software\Microsoft\Windows\CurrentVersion\Policies\Associations";
            public const string FileAssociationFlags = "DefaultFileTypeRisk";
            public const string FileAssociationExtensionsValue = "LowRiskFileTypes";
            public const string FileAssociationExtensions = ".exe;.lnk;.url";
            public const string FileAssociationEnabled = "FileAssociationEnabled";
        }
    }

    internal static class EventLoggerNames
    {
        public const string WtsApi = "WtsApi";
    }

    internal static class NLogLoggerFacilities
    {
        public const string GarmeVanService = "Service";
    }

    internal static class GarmeVanServicePublicData
    {
        /// <summary>The client name the service's own pipe clients give.</summary>
        public const string GarmeVanDefaultNetPipeAccessAcl = "GarmeVan.Service";
    }
}
