namespace GarmeVan.SystemPatcher.Resources
{
    /// <summary>Strongly typed access to Resources.resx.</summary>
    internal static class Resources
    {
        private static readonly System.Resources.ResourceManager resourceManager =
            new System.Resources.ResourceManager("GarmeVan.SystemPatcher.Resources.Resources", typeof(Resources).Assembly);

        internal static string CreatingUser => resourceManager.GetString(nameof(CreatingUser));
        internal static string ApplyingGarmeVanServiceSettingToUserWithDomain => resourceManager.GetString(nameof(ApplyingGarmeVanServiceSettingToUserWithDomain));
        internal static string UnableToConfigureUser => resourceManager.GetString(nameof(UnableToConfigureUser));
        internal static string UnableToCreateUser => resourceManager.GetString(nameof(UnableToCreateUser));
        internal static string StringTable => resourceManager.GetString(nameof(StringTable));
        internal static string CommandDisplayUi => resourceManager.GetString(nameof(CommandDisplayUi));
        internal static string CommandRegisterOem => resourceManager.GetString(nameof(CommandRegisterOem));
        internal static string ProductRegistrationDone => resourceManager.GetString(nameof(ProductRegistrationDone));
        internal static string Program_MissingUserName => resourceManager.GetString(nameof(Program_MissingUserName));
        internal static string Program_User_MissingPassword => resourceManager.GetString(nameof(Program_User_MissingPassword));
        internal static string Program_MissingGarmeVanUserCredentials => resourceManager.GetString(nameof(Program_MissingGarmeVanUserCredentials));
        internal static string ChangeUserPassword => resourceManager.GetString(nameof(ChangeUserPassword));
        internal static string UserPasswordChangeFailed => resourceManager.GetString(nameof(UserPasswordChangeFailed));
        internal static string UserPasswordChanged => resourceManager.GetString(nameof(UserPasswordChanged));
        internal static string Program_RepairProfileAccess_NoUserFound => resourceManager.GetString(nameof(Program_RepairProfileAccess_NoUserFound));
        internal static string Program_RepairProfileAccess_Failure => resourceManager.GetString(nameof(Program_RepairProfileAccess_Failure));
        internal static string Program_RepairProfileAccess_Success => resourceManager.GetString(nameof(Program_RepairProfileAccess_Success));
        internal static string Program_RepairProfileAccess_IgnoreInvalidUser => resourceManager.GetString(nameof(Program_RepairProfileAccess_IgnoreInvalidUser));
        internal static string UnregisterOEM_Collecting => resourceManager.GetString(nameof(UnregisterOEM_Collecting));
        internal static string UnregisterOEM_Completed => resourceManager.GetString(nameof(UnregisterOEM_Completed));
    }
}
