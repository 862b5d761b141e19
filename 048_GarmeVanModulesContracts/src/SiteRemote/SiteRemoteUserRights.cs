/*
 * Defines user rights as 64-bit flags with one bit per right, so several rights combine into one
 * value with bitwise OR.
 */
using System;

namespace GarmeVan.Modules.Contracts.SiteRemote
{
    /// <summary>
    /// For example, ManageAccounts | AccessReports is 2 | 8 = 10, and (value &amp; AccessReports)
    /// != 0 tests whether that single right is set.
    /// </summary>
    [Flags]
    public enum SiteRemoteUserRights : ulong
    {
        None = 0,
        EditOwnAccount = 1,
        ManageAccounts = 2,
        EditConfigurations = 4,
        AccessReports = 8,
        ViewSalesInfo = 16,
        AddMachines = 32,
        EditMachines = 64,
        ManageGroups = 128,
        AccessJobs = 256,
        AccessVnc = 512,
        AccessAllMachines = 1024,
        RunSystemJobTemplates = 2048,
        RunTeamJobTemplates = 4096,
        ViewMachineComponents = 8192,
        WebDavRead = 16384,
        AccessMachineLogs = 32768,
        AccessSiteCaster = 65536,
        WebDavWrite = 131072,
        AccessJobTab = 262144,
        EditOtherSiteCasterCampaigns = 524288,
        AccessSiteCasterCms = 1048576,
        CreateNewProjects = 2097152,
        /// <summary>
        /// EditMachineHardware takes bit 25 (33554432), while bits 22 to 24 and bit 26 belong to
        /// the administration rights below.
        /// </summary>
        EditMachineHardware = 33554432,
        // Rights of the kiosk's administration dialog (006 AdministrationRights).
        CanExitAndLogOff = 4194304,
        CanAccessAdminMenu = 8388608,
        CanReadAllLogs = 16777216,
        CanViewPasswords = 67108864
    }
}
