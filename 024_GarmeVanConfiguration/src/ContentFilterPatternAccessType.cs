/*
 * Access choice for a content filter pattern; the default value 0 is Allow.
 */
namespace GarmeVan.Configuration
{
    public enum ContentFilterPatternAccessType
    {
        Allow,
        Block
    }
}
