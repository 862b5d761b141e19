/*
 * Ways to generate content player sections; the default value 0 is AllDisplays.
 */
namespace GarmeVan.Configuration
{
    public enum ContentPlayerSectionGenerationMethod
    {
        AllDisplays,
        Custom,
        PrimaryAsWorkArea,
        SpanAllDisplays
    }
}
