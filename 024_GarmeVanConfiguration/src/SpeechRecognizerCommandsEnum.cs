/*
 * Speech recognizer commands; Delete is 0, DeleteAll 1 and NewLine 2.
 */
namespace GarmeVan.Configuration
{
    public enum SpeechRecognizerCommandsEnum
    {
        Delete,
        DeleteAll,
        NewLine
    }
}
