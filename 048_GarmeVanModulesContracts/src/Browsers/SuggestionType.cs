/*
 * Kinds a suggestion can have; Unknown is first, so it is the default value.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Browsers
{
  public enum SuggestionType
  {
    Unknown,
    Navigation,
    Query,
    Url
  }
}
