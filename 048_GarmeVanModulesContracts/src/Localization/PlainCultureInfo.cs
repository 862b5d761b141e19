/*
 * Copies the naming fields of a CultureInfo into plain public fields and builds a linked chain of
 * copies for its parent cultures.
 */
using System.Globalization;

namespace GarmeVan.Modules.Contracts.Localization
{
    public class PlainCultureInfo
    {
        public string Name;
        public string NativeName;
        public string DisplayName;
        public string EnglishName;
        public string TwoLetterISOLanguageName;
        public PlainCultureInfo Parent;
        public PlainCultureInfo(CultureInfo cultureInfo)
        {
            this.Name = cultureInfo.Name;
            this.NativeName = cultureInfo.NativeName;
            this.DisplayName = cultureInfo.DisplayName;
            this.EnglishName = cultureInfo.EnglishName;
            this.TwoLetterISOLanguageName = cultureInfo.TwoLetterISOLanguageName;
            // Stops when the parent is its own parent, as the invariant culture is, so the chain
            // never includes it. For example, en-US gets Parent en, and en's Parent stays null.
            if (cultureInfo.Parent == cultureInfo.Parent.Parent)
            {
                return;
            }
            Parent = new PlainCultureInfo(cultureInfo.Parent);
        }
    }
}
