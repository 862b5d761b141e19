/*
 * Contract whose implementers asynchronously fill a given BookmarkedPrompt, completing the
 * returned Task.
 */
using System.Threading.Tasks;

internal interface PromptFiller
{
    Task FillPromptBuilderAsync(BookmarkedPrompt prompt);
}
