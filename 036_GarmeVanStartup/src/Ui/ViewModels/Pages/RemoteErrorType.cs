/*
 * Gives names to numeric error codes. Each case has an explicit value, so a code is matched by its
 * number and not by where it is declared.
 */
using System.Diagnostics.CodeAnalysis;

namespace GarmeVan.Startup.Ui.ViewModels.Pages
{
    /// <summary>
    /// The <see cref="RemoteErrorType" /> enum.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1602", Justification = "Reviewed.")]
    internal enum RemoteErrorType
    {
        /// <summary>
        /// The codes fall into three bands: 1 to 7, 104 to 203, and 11001 to 11006.
        /// </summary>
        MachineNotAuthenticated = 1,
        NotAuthorized = 3,
        MachineNotServiced = 7,

        UserNotAuthenticated = 104,
        InvalidAddress = 106,
        ItemNotFound = 115,
        InsufficientRights = 117,
        LicenseDoesNotCoverClient = 119,
        TeamDoesNotHaveEnoughLicense = 120,
        ExistsAlreadyAndRequiresMachineReplacement = 201,
        MultipleDevicesWithNameExist = 202,
        ExistsInRecycleBin = 203,

        NotFound = 11001,
        ConnectFailure = 11002,
        NameResolutionFailure = 11003,
        SecureChannelFailure = 11004,
        TrustFailure = 11005,
        ServiceUnavailable = 11006,

        /// <summary>
        /// Unknown lies outside every band. Casting an unlisted integer to this enum keeps that
        /// integer and does not turn it into Unknown.
        /// </summary>
        Unknown = -1
    }
}
