/*
 * Element selection targets; the member named Default is 0, and Landmark is 3.
 */
namespace GarmeVan.Configuration
{
    public enum ScreenReaderSelectElementTarget
    {
        Default,
        Heading,
        Interactive,
        Landmark
    }
}
