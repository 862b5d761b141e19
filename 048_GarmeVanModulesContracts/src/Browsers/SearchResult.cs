/*
 * Outcome of an in-page search, returned by ITab.Search and passed to ReportSearchFinished.
 */
namespace GarmeVan.Modules.Contracts.Browsers
{
  public class SearchResult
  {
    public int ActiveMatchIndex;
    public bool Aborted;
    public int Matches;
  }
}
