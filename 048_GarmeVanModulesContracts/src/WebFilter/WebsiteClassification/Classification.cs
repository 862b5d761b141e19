/*
 * Immutable result that pairs an allow or deny decision with the Match behind it; Classifier
 * leaves the Match null when nothing matched.
 */
namespace GarmeVan.Modules.Contracts.WebFilter.WebsiteClassification
{
    public class Classification
    {
        public readonly bool IsAccessAllowed;
        public readonly Match Match;

        public Classification(bool accessAllowed, Match match)
        {
            IsAccessAllowed = accessAllowed;
            Match = match;
        }
    }
}
