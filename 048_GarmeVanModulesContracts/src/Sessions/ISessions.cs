/*
 * Declares the session registry exposed over JSON-RPC under garmeVan.sessions. It lists all
 * sessions, hands out four fixed sessions, and creates sessions, finds them by name and removes
 * them asynchronously.
 */
using JsonRPC;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.Sessions
{
    [RPC("garmeVan.sessions")]
    public interface ISessions
    {
        [RPC]
        ISession[] AllSessions { get; }

        /// <summary>
        /// Default, UserIdle, UserActive and System carry CacheType.Constant. AllSessions is a
        /// plain RPC member.
        /// </summary>
        [RPC(CacheType = CacheType.Constant)]
        ISession Default { get; }

        [RPC(CacheType = CacheType.Constant)]
        ISession UserIdle { get; }

        [RPC(CacheType = CacheType.Constant)]
        ISession UserActive { get; }

        [RPC(CacheType = CacheType.Constant)]
        ISession System { get; }

        [RPC]
        ISession CreateSession(string name);

        [RPC]
        Task RemoveSessionAsync(ISession session);

        [RPC]
        ISession GetSessionByName(string name);
    }
}
