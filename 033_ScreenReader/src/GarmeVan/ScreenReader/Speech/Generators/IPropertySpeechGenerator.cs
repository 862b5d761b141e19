/*
 * Declares a speech generator contract that exposes one UI Automation property identifier.
 */
using GarmeVan.UIAutomation.Enums;

namespace GarmeVan.ScreenReader.Speech.Generators
{
    public interface IPropertySpeechGenerator
    {
        PropertyIds PropertyId { get; }
    }
}
