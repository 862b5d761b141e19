/*
 * Adds the OneCore voices held inside System.Speech to a SpeechSynthesizer's installed voice list,
 * reaching non-public types, members and constructors through reflection. InjectOneCoreVoices
 * first reads the synthesizer's internal voice list and asks the OneCore voice source for its
 * voice definitions. Each definition is wrapped twice before it is appended to that list. Any
 * member that cannot be resolved raises NotSupportedException. When oneCoreFirst is set, the
 * existing voices are taken out first and put back afterwards, so the OneCore entries come ahead
 * of them.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Speech.Synthesis;

namespace GarmeVan.ScreenReader.Speech
{
    public static class SpeechApiReflectionHelper
    {
        /// <summary>
        /// These types are resolved once, when the class is first used. Each field is null if the
        /// assembly has no type of that name.
        /// </summary>
        private static readonly Type m_OneCoreVoiceSourceType = typeof(SpeechSynthesizer).Assembly.GetType("System.Speech.Internal.OneCoreApi.OneCoreVoiceSource");
        private static readonly Type m_OneCoreInstalledVoiceType = typeof(SpeechSynthesizer).Assembly.GetType("System.Speech.Synthesis.OneCoreVoices.OneCoreInstalledVoice");
        private static readonly Type m_OneCoreSynthesizer = typeof(SpeechSynthesizer).Assembly.GetType("System.Speech.Synthesis.OneCoreVoices.OneCoreSpeechSynthesizer");

        public static void InjectOneCoreVoices(this SpeechSynthesizer synthesizer, bool oneCoreFirst)
        {
            var internalSynthesizer = GetProperty(synthesizer, "InternalSynthesizer");

            if (internalSynthesizer == null)
            {
                throw new NotSupportedException("SpeechSynthesizer.InternalSynthesizer cannot be resolved using reflection.");
            }

            var installedVoices = GetField(internalSynthesizer, "_installedVoices") as IList;

            if (installedVoices == null)
            {
                throw new NotSupportedException("SpeechSynthesizer.InternalSynthesizer.installedVoices cannot be resolved using reflection.");
            }

            // Calls the non-public static factory with the name "Speech_OneCore". The using block
            // below disposes the returned source once its voices have been read.
            var oneCoreSvcs = m_OneCoreVoiceSourceType.GetMethod("OneCoreGetInstance", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, new object[] { @"Speech_OneCore" }) as IDisposable;

            if (oneCoreSvcs == null)
            {
                throw new NotSupportedException($@"Failed to get OneCoreVoiceSource reperesented by {m_OneCoreVoiceSourceType}");
            }

            // Snapshot of the current voices, taken only when they must be moved behind the
            // OneCore ones.
            var oldInstalledVoices = oneCoreFirst ? installedVoices.Cast<object>().ToList() : null;

            if (oneCoreFirst)
            {
                installedVoices.Clear();
            }

            try
            {
                using (oneCoreSvcs)
                {
                    // Invoked with two null arguments, and the result is treated as an IList of
                    // voice definitions.
                    var oneCoreReadOnly = m_OneCoreVoiceSourceType.GetMethod("GetInstalledVoices", BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(oneCoreSvcs, new object[2]) as IList;

                    if (oneCoreReadOnly == null)
                    {
                        throw new NotSupportedException("InstalledVoiceDefinition[] OneCoreVoiceSource.GetInstalledVoices() could not be resolved using reflection.");
                    }

                    foreach (var installedVoiceDefinition in oneCoreReadOnly)
                    {
                        // Skips null definitions and any whose non-public Voice property is null.
                        if (installedVoiceDefinition != null && GetProperty(installedVoiceDefinition, "Voice") != null)
                        {
                            // First wrapping: the definition becomes an installed-voice object.
                            // Second wrapping: that object is paired with the internal
                            // synthesizer, and this second object is what enters the list.
                            var oneCoreInstalledVoice = typeof(SpeechSynthesizer).Assembly.CreateInstance(m_OneCoreInstalledVoiceType.FullName, true, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { installedVoiceDefinition }, null, null);

                            if (oneCoreInstalledVoice == null)
                            {
                                throw new NotSupportedException($@"Failed to create instance of {m_OneCoreInstalledVoiceType} using reflection.");
                            }

                            var wrappedOneCoreInstalledVoice = typeof(SpeechSynthesizer).Assembly.CreateInstance(m_OneCoreSynthesizer.FullName, true, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { internalSynthesizer, oneCoreInstalledVoice }, null, null);

                            if (wrappedOneCoreInstalledVoice == null)
                            {
                                throw new NotSupportedException($@"Failed to create instance of {m_OneCoreSynthesizer} using reflection.");
                            }

                            installedVoices.Add(wrappedOneCoreInstalledVoice);
                        }
                    }
                }
            }
            finally
            {
                // Runs even if reading or wrapping throws, so the earlier voices are restored
                // after whatever OneCore entries were already added.
                if (oneCoreFirst)
                {
                    foreach (var item in oldInstalledVoices)
                    {
                        installedVoices.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Both helpers look only at non-public instance members. They return null when the member
        /// is missing, and a null instance throws.
        /// </summary>
        private static object GetProperty(object instance, string propertyName)
        {
            return instance.GetType().GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(instance);
        }

        private static object GetField(object instance, string fieldName)
        {
            return instance.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(instance);
        }
    }
}
