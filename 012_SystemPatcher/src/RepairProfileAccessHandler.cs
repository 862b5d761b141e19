/*
 * Repairs profile access for every user the patcher can find and reports whether all repairs
 * succeeded. GetUsers lazily gathers candidates from the service's stored user and from two
 * registry keys, read in the 64-bit view on 64-bit systems and in the 32-bit view always.
 * Candidates are resolved to SIDs, and the iterator yields each SID at most once. Execute forces
 * that list, repairs each user through the users service, and logs every change and issue the
 * service reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Microsoft.Win32;
using GarmeVan.Common.User;
using GarmeVan.SystemPatcher;
using GarmeVan.SystemPatcher.Commands;
using Resources = GarmeVan.SystemPatcher.Resources.Resources;

internal sealed class RepairProfileAccessHandler : ServiceCommandBase<RepairProfileAccessOptions>
{
    public RepairProfileAccessHandler(JsonRPC.MessageClient messageClient) : base(messageClient)
    {
    }

    public override CommandReturnCode Execute(RepairProfileAccessOptions opts)
    {
        // ToArray runs the lazy GetUsers iterator once, doing all registry reads and SID lookups
        // here.
        var users = GetUsers().ToArray();

        // No users found is not an error: it is logged and the command succeeds.
        if (users.Length == 0)
        {
            LogInfo(Resources.Program_RepairProfileAccess_NoUserFound);
            return CommandReturnCode.Ok;
        }

        var allSucceeded = true;
        foreach (var user in users)
        {
            // Uses &= rather than && so every user is repaired even after an earlier failure; one
            // failure makes the whole command fail.
            allSucceeded &= RepairProfileAccess(user);
        }

        if (!allSucceeded)
            return CommandReturnCode.UnableToRepairProfileAccess;

        return CommandReturnCode.Ok;
    }

    private bool RepairProfileAccess(UserInfo user)
    {
        GarmeVan.Common.Contracts.Service.ProfileAccessResult result;

        try
        {
            // Any exception from the service is logged with the user and treated as a failed
            // repair, so one bad user does not stop the loop.
            result = UsersService.RepairProfileAccess(user).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            LogError(string.Format(Resources.Program_RepairProfileAccess_Failure, user, ex));
            return false;
        }

        // Missing SID or profile path values are shown as "??" instead of blank.
        LogInfo(string.Format(Resources.Program_RepairProfileAccess_Success, user, result.UserSid ?? "??",
            result.ProfilePath ?? "??"));

        foreach (string change in result.Changes)
        {
            LogInfo(change);
        }

        foreach (string issue in result.Issues)
        {
            LogError(issue);
        }

        // Success depends on the result's Valid flag, not on whether any changes or issues were
        // reported.
        return result.Valid;
    }

    private IEnumerable<UserInfo> GetUsers()
    {
        var users = new List<UserInfo>();

        if (SystemService.GarmeVanUserCredentials != null)
            users.Add(SystemService.GarmeVanUserCredentials);

        foreach (var registryView in GetRegistryViews())
        {
            // On a 64-bit OS both registry views are read, so the same user can be added twice;
            // the SID check below removes duplicates.
            ReadUserInfoFromRegistry(users, registryView, "SOFTWARE\\GarmeVan\\EventHandling\\LogoutHandler",
                "User", "Domain", isSkUserList: false);
            // This key contributes its user only when its SK_UserList value is numerically one.
            ReadUserInfoFromRegistry(users, registryView, "SOFTWARE\\GarmeVan",
                "GarmeVanUser", "Domain", isSkUserList: true);
        }

        // SIDs are compared ignoring case, so two spellings of one SID count as one user.
        var uniqueSids = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        foreach (var user in users)
        {
            string sid;

            try
            {
                // Users whose names cannot be translated to a SID are logged and skipped instead
                // of ending the enumeration.
                sid = ((SecurityIdentifier) user.IdentityReference.Translate(typeof(SecurityIdentifier))).Value;
            }
            catch (Exception ex)
            {
                LogError(string.Format(Resources.Program_RepairProfileAccess_IgnoreInvalidUser, user, ex.Message));
                continue;
            }

            if (!uniqueSids.Add(sid))
                continue;

            yield return user;
        }
    }

    private static IEnumerable<RegistryView> GetRegistryViews()
    {
        if (Environment.Is64BitOperatingSystem)
            yield return RegistryView.Registry64;

        yield return RegistryView.Registry32;
    }

    private static void ReadUserInfoFromRegistry(
        ICollection<UserInfo> users,
        RegistryView registryView,
        string keyName,
        string valueName,
        string domainValueName,
        bool isSkUserList)
    {
        // A missing subkey, a flag that is not one, or a blank user name adds nothing; the domain
        // value may be absent and is then passed as null.
        using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
        using (var subKey = hklm.OpenSubKey(keyName))
        {
            if (subKey == null)
                return;

            if (isSkUserList && !IsNumericallyOne(subKey.GetValue("SK_UserList")))
                return;

            var userName = subKey.GetValue(valueName) as string;

            if (string.IsNullOrWhiteSpace(userName))
                return;

            users.Add(new UserInfo(userName, subKey.GetValue(domainValueName) as string));
        }
    }

    private static bool IsNumericallyOne(object value)
    {
        // Convert.ToString turns a DWORD 1 into "1" and a null value into an empty string. So 1 or
        // "1" returns true, -1 returns true, and a missing value or 0 returns false.
        var str = Convert.ToString(value);

        return 
            string.Equals(str, "1", StringComparison.InvariantCultureIgnoreCase) ||
            str == "-1";
    }
}
