/*
 * Distinguishes a normal area from a work area; it holds no logic.
 */
namespace GarmeVan.Configuration
{


    public enum AreaType
    {
        Normal,
        WorkArea
    }
}
