/// <summary>A verb's handler: runs the verb's options and answers the program's exit code.</summary>
public interface ICommand<T>
{
    CommandReturnCode Execute(T options);
}

/// <summary>The program's exit codes.</summary>
public enum CommandReturnCode
{
    Ok,
    ParsingError,
    UnableToApplyDefaultSettings,
    UnableToFindDefaultSettings,
    UnableToChangePassword,
    UnableToCreateUser,
    UnableToDeleteUser,
    UnableToRepairProfileAccess,
    GarmeVanUserIsLoggedIn
}

public enum GetDefaultOrSpecifiedUserCredentialsResult
{
    Ok,
    MissingUserName,
    MissingPassword,
    MissingGarmeVanUser
}

/// <summary>The log facility of the patcher's lines in the service log.</summary>
internal static class LogConstants
{
    public const string COMPONENT_ID = GarmeVan.Common.Contracts.Logger.LogFacilities.SystemPatcher;
}
