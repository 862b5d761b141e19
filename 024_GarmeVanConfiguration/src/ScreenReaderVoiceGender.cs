/*
 * Voice gender choices; the default value 0 is Female, and NotSet is 3.
 */
namespace GarmeVan.Configuration
{
    public enum ScreenReaderVoiceGender
    {
        Female,
        Male,
        Neutral,
        NotSet
    }
}
