/*
 * Declares the user-account service contract exposed over RPC as garmeVan.service.users. It covers
 * listing local user and domain names, creating and deleting accounts, display name and password
 * changes, profile access checks and repairs, per-user system security settings and shell
 * selection, and credential verification. Eighteen calls return tasks and three are synchronous:
 * ApplyOrRevokePatcher, CheckIsUserLoggedIn and GetSystemSecuritySettingsBySid. Most calls take
 * UserCredentials, while the login, existence and profile calls take UserInfo and the SID lookup
 * takes a raw string.
 */
using System.Threading.Tasks;
using JsonRPC;
using GarmeVan.Common.Security.Applicators;
using GarmeVan.Common.User;

namespace GarmeVan.Common.Contracts.Service
{
	[RPC("garmeVan.service.users")]
	public interface IGarmeVanServiceUsers
	{
		/// <summary>
		/// Delivers AuditEventArgs to RPC subscribers, with a category, a message, a severity and
		/// progress counters.
		/// </summary>
		[RPC]
		event AuditEventHandler ApplySecuritySettingsAudit;

		[RPC]
		void ApplyOrRevokePatcher(string backupPath, string patcherFilePath, bool applyPatch);

		/// <summary>
		/// Both name lookups take timeoutInSeconds, which defaults to 10.
		/// </summary>
		[RPC]
		Task<string[]> GetLocalMachineUserNames(int timeoutInSeconds = 10);

		[RPC]
		Task<string[]> GetDomainNames(int timeoutInSeconds = 10);

		[RPC]
		bool CheckIsUserLoggedIn(UserInfo userInfo);

		[RPC]
		Task DeleteUser(UserCredentials userCredentials, bool deleteUserProfileFolder);

		[RPC]
		Task CreateUser(UserCredentials userCredentials);

		[RPC]
		Task<string> GetDisplayName(UserCredentials userCredentials);

		[RPC]
		Task ChangeDisplayName(UserCredentials userCredentials, string newDisplayName);

		[RPC]
		Task ChangePassword(UserCredentials userCredentials, string newPassword);

		[RPC]
		Task SetPassword(UserCredentials userCredentials, string newPassword);

		[RPC]
		Task ProvidePassword(UserCredentials userCredentials, string newPassword);

		[RPC]
		Task<bool> UserExists(UserInfo userInfo);

		[RPC]
		Task<ProfileAccessResult> VerifyProfileAccess(UserInfo userInfo);

		[RPC]
		Task<ProfileAccessResult> RepairProfileAccess(UserInfo userInfo);

		[RPC]
		Task<SystemSecuritySettings> GetDefaultSystemSecuritySettings(UserCredentials userCredentials);

		[RPC]
		Task<SystemSecuritySettings> GetSystemSecuritySettings(UserCredentials userCredentials);

		[RPC]
		SystemSecuritySettings GetSystemSecuritySettingsBySid(string sid);

		[RPC]
		Task ApplySystemSecuritySettings(UserCredentials userCredentials, SystemSecuritySettings settings);

		[RPC]
		Task SetSystemShell(UserCredentials userCredentials, string path);

		[RPC]
		Task<string> GetSystemShell(UserCredentials userCredentials);

		[RPC]
		Task<CredentialsVerificationResult> VerifyCredentials(UserCredentials userCredentials);
	}
}
