using System.Collections.Generic;

namespace GarmeVan.Modules.Contracts.WebFilter.WebsiteClassification
{
    public class Classifier
    {
        public Classification Classify(IEnumerable<Match> matches)
        {
            foreach (var m in matches)
            {
                // Find the first forbidden match
                if (!m.Forbid)
                    continue;
                
                // We found at least one forbidden item.
                return new Classification(false, m);
            }

            // Find the first allowed match
            foreach (var m in matches)
                if (m.Allow)
                    return new Classification(true, m);

            return new Classification(true, null);
        }
    }
}
