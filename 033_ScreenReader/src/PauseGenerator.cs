using System;
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeakCommands;

/// <summary>
/// A <see cref="PromptFiller"/> that adds a break of a given length.
/// </summary>
sealed class PauseGenerator : PromptFiller
{
    readonly float lengthInSeconds = 0.25f;

    /// <summary>
    /// Create a new <see cref="PauseGenerator"/> instance.
    /// </summary>
    /// <param name="command">The command that holds the length of the pause in seconds.</param>
    internal PauseGenerator(SpeakCommand command) { this.lengthInSeconds = command.PauseLengthInSeconds; }

    public float LengthInSeconds => lengthInSeconds;

    public Task FillPromptBuilderAsync(BookmarkedPrompt controller) { controller.PromptBuilder.AppendBreak(TimeSpan.FromSeconds(LengthInSeconds)); return Task.CompletedTask; }
}
