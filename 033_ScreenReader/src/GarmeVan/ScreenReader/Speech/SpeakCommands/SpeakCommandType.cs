/*
 * Lists the four kinds of step that a speak command can carry.
 */
namespace GarmeVan.ScreenReader.Speech.SpeakCommands
{
    public enum SpeakCommandType
    {
        SayText,
        Pause,
        SetLanguage,
        PlayAudioFile
    }
}
