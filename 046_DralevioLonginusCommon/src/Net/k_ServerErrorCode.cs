/*
 * Defines server error codes that count up implicitly from CommandNotSupported (100) to
 * InsufficientRights (117), together with the four machine-adding behaviours numbered 0 to 3.
 */
namespace Dralevio.Longinus.Common.Net
{
    public enum e_ServerErrorCodes
    {
        CommandNotSupported = 100,
        /// <summary>
        /// Every code after 100 depends on its position, so inserting a member changes every later
        /// number.
        /// </summary>
        MissingKeyFile,
        KeyExchangeFailed,
        InvalidCommandSyntax,
        UserNotFound,
        AuthorizationRequired,
        InvalidRequest,
        InternalServerError,
        CommandExecutionException,
        InvalidArguments,
        MachineNotIdentified,
        ObjectNotFound,
        NoMatchingLiveRequest,
        UnsupportedVersion,
        MachineNotServiced,
        MachineNotFound,
        MachineAlreadyIdentified,
        InsufficientRights
    }

    public enum e_AddMachineBehaviour
    {
        AddMachine = 0,
        ReplaceMachine,
        ReturnError,
        k_UseExistingMachine
    }
}
