/*
 * Immutable record of one classification hit: its source, keyword and content, plus allow, forbid
 * and complaints flags, all set once in the constructor.
 */
using System;

namespace GarmeVan.Modules.Contracts.WebFilter.WebsiteClassification
{
    public class Match
    {
        public readonly string Source;
        public readonly string Keyword;
        public readonly string Content;
        public readonly bool Allow;
        /// <summary>
        /// Classifier checks Forbid before Allow, so a match with both flags set counts as
        /// forbidden.
        /// </summary>
        public readonly bool Forbid;
        public readonly bool ComplaintsAllowed;
        public Match(string source, string keyword, string content, bool allow, bool forbid, bool complaintsAllowed)
        {
            this.Source = source;
            this.Keyword = keyword;
            this.Content = content;
            this.Allow = allow;
            this.Forbid = forbid;
            this.ComplaintsAllowed = complaintsAllowed;
        }
        /// <summary>
        /// ComplaintsAllowed is left out of this text.
        /// </summary>
        public override string ToString() => String.Format("Source={0}, Keyword={1}, Content={2}, Allow={3}, Forbid={4}", this.Source, this.Keyword, this.Content, this.Allow, this.Forbid);
    }
}
