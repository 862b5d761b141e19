/*
 * Reports recognized text together with the pattern that matched it and, when known, the index of
 * the matching phrase within that pattern.
 */
namespace GarmeVan.Modules.Contracts.SpeechRecognizer
{
    public class SpeechRecognizedEventArg
    {
        ISpeechRecognitionPattern _UsedPattern;

        public ISpeechRecognitionPattern UsedPattern
        {
            get { return this._UsedPattern; }
            set { this._UsedPattern = value; }
        }

        /// <summary>
        /// Nullable, so a missing phrase index stays distinct from index 0.
        /// </summary>
        int? _UsedPatternPhraseIndex;

        public int? UsedPatternPhraseIndex
        {
            get { return this._UsedPatternPhraseIndex; }
            set { this._UsedPatternPhraseIndex = value; }
        }

        string _Text;

        public string Text
        {
            get { return this._Text; }
            set { this._Text = value; }
        }
    }
}
