/*
 * Describes one step of a speech sequence, which is speaking text, switching language, pausing or
 * playing an audio file, chosen by Type. The factory helpers fill in only the fields each kind
 * needs. CreateAction later turns the command into the matching PromptFiller object and hands it
 * the whole command. Text comes either from Text or from an attached TextRangeExtraction, and
 * MustTranslate marks whether it is translated first. Value equality covers every field except
 * OnPostTranslation.
 */
using GarmeVan.UIAutomation;
using System;
using System.Globalization;
using System.Linq;
using System.Speech.Synthesis;

namespace GarmeVan.ScreenReader.Speech.SpeakCommands
{
    public sealed class SpeakCommand : IEquatable<SpeakCommand>
    {
        /// <summary>
        /// A single shared zero-length array, so an empty command result needs no new allocation.
        /// </summary>
        public static readonly SpeakCommand[] Rejected = new SpeakCommand[0];

        private SpeakCommandType m_Type;
        private TextRangeExtraction m_TextRangeExtraction;
        private string m_Text;
        private bool m_MustTranslate;
        /// <summary>
        /// Applied to translated text. Equals and GetHashCode ignore it, so two commands that
        /// differ only in this handler compare equal.
        /// </summary>
        private Func<string, string> m_OnPostTranslation;
        private SayAs m_SayAs = SayAs.Text;
        private string m_Language;
        /// <summary>
        /// Defaults to a quarter second. ToString shows it only for Pause commands.
        /// </summary>
        private float m_PauseLengthInSeconds = 0.25f;
        private string m_AudioFilePath;

        public SpeakCommandType Type
        {
            get => m_Type;
            set => m_Type = value;
        }

        /// <summary>
        /// The extraction is reached through internal methods rather than a public property, and
        /// only the two extraction factories below set it.
        /// </summary>
        internal TextRangeExtraction GetTextExtraction()
        {
            return m_TextRangeExtraction;
        }

        internal void SetTextExtraction(TextRangeExtraction textRangeExtraction)
        {
            m_TextRangeExtraction = textRangeExtraction;
        }

        public string Text
        {
            get => m_Text;
            set => m_Text = value;
        }

        public bool MustTranslate
        {
            get => m_MustTranslate;
            set => m_MustTranslate = value;
        }

        public Func<string, string> OnPostTranslation
        {
            get => m_OnPostTranslation;
            set => m_OnPostTranslation = value;
        }

        public SayAs SayAs
        {
            get => m_SayAs;
            set => m_SayAs = value;
        }

        public string Language
        {
            get => m_Language;
            set => m_Language = value;
        }

        public float PauseLengthInSeconds
        {
            get => m_PauseLengthInSeconds;
            set => m_PauseLengthInSeconds = value;
        }

        public string AudioFilePath
        {
            get => m_AudioFilePath;
            set => m_AudioFilePath = value;
        }

        /// <summary>
        /// Maps Type to the PromptFiller subclass that renders it, passing this command so the
        /// filler reads whichever fields apply. Any Type outside these four cases throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal PromptFiller CreateAction()
        {
            switch (m_Type)
            {
                case SpeakCommandType.SayText:
                    return new SpokenText(this);
                case SpeakCommandType.SetLanguage:
                    return new VoicePromptFiller(this);
                case SpeakCommandType.Pause:
                    return new PauseGenerator(this);
                case SpeakCommandType.PlayAudioFile:
                    return new AudioFileSpeechPart(this);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// For SayText the MustTranslate check runs first, so a translated command prints Text even
        /// when an extraction is attached. Otherwise extraction units are joined with spaces: units
        /// "Hello" and "world" give "SayText(Hello world)". Plain text gets a ", noTranslate"
        /// suffix.
        /// </summary>
        public override string ToString()
        {
            switch (m_Type)
            {
                case SpeakCommandType.SayText:

                    if (m_MustTranslate)
                        return "SayText(" + m_Text + ")";

                    if (m_TextRangeExtraction != null)
                        return "SayText(" + string.Join(" ", m_TextRangeExtraction.Units.Select(x => x.Text)) + ")";

                    return "SayText(" + m_Text + ", noTranslate)";
                case SpeakCommandType.Pause:
                    // Interpolation formats the float with the current culture, so 0.25 may print
                    // as "0.25s" or "0,25s".
                    return $"Pause({m_PauseLengthInSeconds}s)";
                case SpeakCommandType.SetLanguage:
                    return "SetLanguage(" + m_Language + ")";
                case SpeakCommandType.PlayAudioFile:
                    return "PlayAudioFile(" + m_AudioFilePath + ")";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #region Helpers

        internal static SpeakCommand CreatePause(float pauseLengthInSeconds)
        {
            return new SpeakCommand
            {
                Type = SpeakCommandType.Pause,
                PauseLengthInSeconds = pauseLengthInSeconds
            };
        }

        /// <summary>
        /// Reduces a culture to its two-letter code, so de-DE gives "de". A null culture yields a
        /// command whose Language is null.
        /// </summary>
        internal static SpeakCommand CreateSetLanguage(CultureInfo cultureInfo)
        {
            return CreateSetLanguage(cultureInfo?.TwoLetterISOLanguageName);
        }

        internal static SpeakCommand CreateSetLanguage(string twoLetterISOLanguageName)
        {
            return new SpeakCommand
            {
                Type = SpeakCommandType.SetLanguage,
                Language = twoLetterISOLanguageName
            };
        }

        internal static SpeakCommand CreatePlayAudioFile(string filePath)
        {
            return new SpeakCommand { Type = SpeakCommandType.PlayAudioFile, AudioFilePath = filePath };
        }

        /// <summary>
        /// Keeps the post-translation handler. CreateSayText below leaves it null and marks the
        /// text as not needing translation.
        /// </summary>
        internal static SpeakCommand CreateTranslatedSayText(string text, SayAs sayAs, Func<string, string> postTranslationHandler)
        {
            return new SpeakCommand
            {
                Type = SpeakCommandType.SayText,
                Text = text,
                MustTranslate = true,
                SayAs = sayAs,
                OnPostTranslation = postTranslationHandler
            };
        }

        internal static SpeakCommand CreateSayText(string text, SayAs sayAs)
        {
            return new SpeakCommand
            {
                Type = SpeakCommandType.SayText,
                Text = text,
                MustTranslate = false,
                SayAs = sayAs
            };
        }

        /// <summary>
        /// Text stays null here and the words come from the extraction units. The translated
        /// variant below differs only in setting MustTranslate to true.
        /// </summary>
        internal static SpeakCommand CreateSayTextFromExtraction(TextRangeExtraction extraction, SayAs sayAs)
        {
            var command = new SpeakCommand { Type = SpeakCommandType.SayText };
            command.SetTextExtraction(extraction);
            command.MustTranslate = false;
            command.SayAs = sayAs;
            return command;
        }

        internal static SpeakCommand CreateTranslatedSayTextFromExtraction(TextRangeExtraction extraction, SayAs sayAs)
        {
            var command = new SpeakCommand { Type = SpeakCommandType.SayText };
            command.SetTextExtraction(extraction);
            command.MustTranslate = true;
            command.SayAs = sayAs;
            return command;
        }

        /// <summary>
        /// The extraction is compared with its own Equals. float.Equals treats two NaN pause
        /// lengths as equal, unlike ==.
        /// </summary>
        public bool Equals(SpeakCommand other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Type == other.Type
                && Equals(GetTextExtraction(), other.GetTextExtraction())
                && Text == other.Text
                && MustTranslate == other.MustTranslate
                && SayAs == other.SayAs
                && Language == other.Language
                && PauseLengthInSeconds.Equals(other.PauseLengthInSeconds)
                && AudioFilePath == other.AudioFilePath;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((SpeakCommand)obj);
        }

        /// <summary>
        /// Folds in the same fields Equals uses by multiplying by 397 and XOR-ing each one.
        /// unchecked lets the multiplication wrap on overflow, and null references contribute 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)Type;
                hashCode = (hashCode * 397) ^ (GetTextExtraction() != null ? GetTextExtraction().GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Text != null ? Text.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ MustTranslate.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)SayAs;
                hashCode = (hashCode * 397) ^ (Language != null ? Language.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ PauseLengthInSeconds.GetHashCode();
                hashCode = (hashCode * 397) ^ (AudioFilePath != null ? AudioFilePath.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// The static object.Equals handles null on either side, so comparing with null does not
        /// throw and is true only when both operands are null.
        /// </summary>
        public static bool operator ==(SpeakCommand x, SpeakCommand y)
        {
            return Equals(x, y);
        }

        public static bool operator !=(SpeakCommand x, SpeakCommand y)
        {
            return !Equals(x, y);
        }

        #endregion
    }
}
