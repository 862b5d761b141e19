namespace GarmeVan.Modules.Audio
{
    /// <summary>Log texts of <see cref="Audio"/> (the resource class is not in the repo; these are its two format members).</summary>
    internal static class Translations
    {
        internal const string Audio_InitializeAudio_Exception_therror = "Audio initialization failed: {0}";

        internal const string Audio_InitializeAudio_AnMMDevice_updateproblem_WillRetry10TimesAfterAFiveSe = "An audio device update problem occurred, {0} retries left";
    }
}
