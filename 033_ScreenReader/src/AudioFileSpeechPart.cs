/*
 * Turns a speak command into an audio clip in a speech prompt. It appends the command's audio
 * file, or a fallback asset file when the command has none.
 */
using System.IO;
using System.Speech.Synthesis;
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeakCommands;

internal sealed class AudioFileSpeechPart : PromptFiller
{
    private readonly string filePath;

    internal AudioFileSpeechPart(SpeakCommand command) => filePath = command.AudioFilePath;

    public string FilePath => filePath;
    public Task FillPromptBuilderAsync(BookmarkedPrompt promptBuilder)
    {
        var promptBuilderInternal = promptBuilder.PromptBuilder;

        // A null path falls back to a file in the speaker's assets directory, named by a
        // string-table entry.
        var filePath = FilePath ??
                       Path.Combine(promptBuilder.Speaker.AssetsDirectoryPath, SpeechStringTable.GetString(1245143145));

        promptBuilderInternal.AppendAudio(filePath);

        return Task.CompletedTask;
    }
}
