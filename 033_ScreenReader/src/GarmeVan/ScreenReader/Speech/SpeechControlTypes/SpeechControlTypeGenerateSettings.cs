/*
 * Groups the inputs passed to a speech control-type generator: the target element, the screen
 * reader, a cancellation token and a default search condition, all held as public mutable fields.
 */
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Conditions;
using System.Threading;

namespace GarmeVan.ScreenReader.Speech.SpeechControlTypes
{
    public sealed class SpeechControlTypeGenerateSettings
    {
        public UIAutomationElement Element;
        public ScreenReader ScreenReader;
        public CancellationToken CancellationToken;
        public Condition DefaultSearchCondition;
    }
}
