/*
 * Error codes and an address-error kind used by this JSON-RPC layer.
 */
namespace Dralevio.Framework.JsonRpc
{
    public enum ErrorType
    {
        /// <summary>
        /// The negative codes lie in the range JSON-RPC 2.0 reserves for protocol errors.
        /// JsonRpcTarget itself raises MethodNotFound, InvalidParams and InternalError.
        /// </summary>
        ParseError = -32700,
        InvalidRequest = -32600,
        MethodNotFound = -32601,
        InvalidParams = -32602,
        InternalError = -32603,
        ExceededFileSize = 1,
        MachineNotAuthenticated = 2,
        NotAuthorized = 3,
        Forbidden = 4,
        MachineNotServiced = 7,
        UserNotAuthenticated = 104,
        InvalidAddress = 106,
        ItemNotFound = 115,
        InsufficientRights = 117,
        LicenseDoesNotCoverClientType = 119,
        TeamDoesNotHaveEnoughLicenses = 120,
        ExistsAlreadyAndRequiresMachineReplacement = 201,
        MultipleDevicesWithNameExist = 202,
        ExistsInRecycleBin = 203,
    }

    public enum InvalidAddressErrorType
    {
        Country,

        State,
    }
}
