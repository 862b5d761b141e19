/*
 * Declares the site-remote module contract over JSON-RPC. It covers registration data, the team
 * name, registering and unregistering, the auto-registration status, and user-rights lookups both
 * online and offline. It also covers a master-password check and the server-certificate validation
 * setting.
 */
using JsonRPC;
using GarmeVan.SiteRemote;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.SiteRemote
{
    [RPC("garmeVan.siteRemote")]
    [RPCIncludeEnumInJavaScriptProxy(typeof(SiteRemoteUserRights))]
    public interface ISiteRemote : IGarmeVanModule
    {
        /// <summary>
        /// RegistrationData is marked CacheType.Property, while GetRegistrationDataAsync returns
        /// the same type through a task.
        /// </summary>
        [RPC(CacheType =CacheType.Property)]
        RegistrationData RegistrationData { get; }

        [RPC]
        Task<RegistrationData> GetRegistrationDataAsync();

        [RPC]
        Task<string> GetTeamNameAsync();

        [RPC]
        AutoRegistrationStatus AutoRegistrationStatus { get; }

        /// <summary>
        /// Blackboard carries no RPC attribute, unlike every other member of this interface,
        /// although IBlackboard itself is marked for RPC.
        /// </summary>
        IBlackboard Blackboard { get; }

        [RPC]
        Task<RegisterResult> RegisterAsync(RegistrationInput input, bool replaceIfNameExists);

        [RPC]
        Task<UnregisterResult> UnregisterAsync(UnregistrationInput input);

        [RPC]
        bool IsMasterPassword(string password);

        [RPC]
        Task<SiteRemoteUserRights[]> GetUserRights(string username, string password);

        [RPC]
        Task<SiteRemoteUserRights[]> GetOfflineUserRightsAsync(string username, string password);

        [RPC]
        void DeleteAutoregistration();

        [RPC]
        void SetValidateServerCertificate(bool validateServerCertificate);

        [RPC]
        Task<bool> IsServerCertificateValid();

    }
}
