/*
 * Stores and reads string values by string key through the service over RPC.
 */
using JsonRPC;

namespace GarmeVan.Common.Contracts.Service
{
    [RPC("garmeVan.service.secureData")]
    public interface IGarmeVanServiceSecureData
    {
        [RPC]
        void SetSecureData(string key, string value);

        [RPC]
        string GetSecureData(string key);
    }
}
