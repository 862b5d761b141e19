using Newtonsoft.Json.Linq;

namespace GarmeVan.Common.Contracts
{
    /// <summary>Conversions ContentProjectConfiguration.GetRows calls by reflection, one per constructor parameter type.</summary>
    public static class Extensions
    {
        public static T ToObject<T>(JToken token) => token.ToObject<T>();
    }
}
