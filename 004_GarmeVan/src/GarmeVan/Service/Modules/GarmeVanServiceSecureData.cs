using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Processes;
using GarmeVan.Service.Utils;

namespace GarmeVan.Service.Modules
{
    public sealed class GarmeVanServiceSecureData : IGarmeVanServiceSecureData
    {
        public void SetSecureData(string key, string value)
        {
            LsaUtils.StorePrivateData(key, value);
        }

        public string GetSecureData(string key)
        {
            try
            {
                return LsaUtils.RetrievePrivateData(key);
            }
            catch
            {
                // ignored
                return null;
            }
        }
    }
}
