/*
 * Declares a speech generator contract that exposes one UI Automation pattern identifier.
 */
using GarmeVan.UIAutomation.Enums;

namespace GarmeVan.ScreenReader.Speech.Generators
{
    public interface IPatternSpeechGenerator
    {
        PatternIds PatternId { get; }
    }
}
