/*
 * Identifies a UWP package by name and family name.
 */
namespace GarmeVan.Configuration
{
    public class UwpPackageName
    {
        #region Properties

        public string FamilyName { get; set; }

        public string Name { get; set; }

        #endregion
    }
}
