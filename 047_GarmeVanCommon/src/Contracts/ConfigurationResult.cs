/*
 * Holds a name and a flag recording whether it changed.
 */
namespace GarmeVan.Common.Contracts
{
    public class ConfigurationResult
    {
        #region properties
        public string Name { get; set; }

        public bool Changed { get; set; }
        #endregion
    }
}
