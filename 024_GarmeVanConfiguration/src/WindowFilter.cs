/*
 * Describes which windows a rule applies to, by application, class, title, module, tag, control
 * id, handle and child windows. Text criteria are turned into TextScanner instances on demand,
 * cached, and kept out of JSON. Equality compares the stored criteria. Sorting ranks filters by a
 * specificity score in which a tag or an application weighs far more than a class, title or
 * module, so the more specific filters sort ahead.
 */
namespace GarmeVan.Configuration
{
    using Newtonsoft.Json;
    using GarmeVan.Common.Module;
    using System;
    using System.Linq;
    using System.Text;


    public class WindowFilter : IEquatable<WindowFilter>, IComparable<WindowFilter>
    {
        /// <summary>
        /// These fields cache the scanners below. Each one stays null until its getter first runs
        /// while its source string is non-empty.
        /// </summary>
        private TextScanner applicationScanner;
        private TextScanner classScanner;
        private TextScanner moduleScanner;
        private TextScanner tagScanner;
        private TextScanner titleScanner;

        public WindowFilter()
        {
            this.ChildWindows = new ChildWindowFilter();
        }


        /// <summary>
        /// JsonIgnore keeps this derived value out of serialized JSON. The getter returns null
        /// while Application is null or empty. Once a scanner is built, it is not rebuilt if
        /// Application changes later.
        /// </summary>
        [JsonIgnore]
        public TextScanner ApplicationScanner
        {
            get
            {
                if (this.applicationScanner == null && !string.IsNullOrEmpty(this.Application))
                {
                    this.applicationScanner = new TextScanner(this.Application, true);
                }

                return this.applicationScanner;
            }
        }


        [JsonIgnore]
        public TextScanner TagScanner
        {
            get
            {
                if (this.tagScanner == null && !string.IsNullOrEmpty(Tag))
                {
                    this.tagScanner = new TextScanner(this.Tag, true);
                }

                return tagScanner;
            }
        }

        [JsonIgnore]
        public TextScanner ClassTextScanner
        {
            get
            {
                if (classScanner == null && !string.IsNullOrEmpty(this.Class))
                {
                    this.classScanner = new TextScanner(this.Class, true);
                }

                return this.classScanner;
            }
        }

        [JsonIgnore]
        public TextScanner TitleTextScanner
        {
            get
            {
                if (this.titleScanner == null && !string.IsNullOrEmpty(this.Title))
                {
                    // Title and Module pass false to TextScanner, whereas Application, Tag and
                    // Class pass true.
                    this.titleScanner = new TextScanner(this.Title, false);
                }

                return this.titleScanner;
            }
        }

        [JsonIgnore]
        public TextScanner ModuleTextScanner
        {
            get
            {
                if (this.moduleScanner == null && !string.IsNullOrEmpty(this.Module))
                {
                    this.moduleScanner = new TextScanner(this.Module, false);
                }

                return this.moduleScanner;
            }
        }

        public bool Equals(WindowFilter other)
        {
            // String criteria are compared with ordinal, case-sensitive ==. The cached scanners
            // are not compared, and ChildWindows is compared through its own Equals.
            return this.Class == other.Class && this.Title == other.Title && this.Module == other.Module
                && this.ChildWindows.Equals(other.ChildWindows) && this.ControlId == other.ControlId
                && this.Application == other.Application && this.UseApplicationMainWindow == other.UseApplicationMainWindow
                && this.IgnoreGarmeVanWindows == other.IgnoreGarmeVanWindows && this.Tag == other.Tag
                && this.Handle == other.Handle;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();

            // A Handle of 0 is treated as not set and is left out of the text.
            if (this.Handle != default(long))
            {
                builder.Append(string.Format(Properties.Resources.WindowFilterFormatStringHandle, this.Handle));
            }

            if (!string.IsNullOrEmpty(this.Application))
            {
                builder.Append(Properties.Resources.WindowFilterFormatStringApplicationStart + this.Application + Properties.Resources.WindowFilterFormatStringEnd);
            }

            if (!string.IsNullOrEmpty(this.Title))
            {
                builder.Append(Properties.Resources.WindowFilterFormatStringTitleStart + this.Title + Properties.Resources.WindowFilterFormatStringEnd);
            }

            if (!string.IsNullOrEmpty(this.Class))
            {
                builder.Append(Properties.Resources.WindowFilterFormatStringClassStart + this.Class + Properties.Resources.WindowFilterFormatStringEnd);
            }

            if (!string.IsNullOrEmpty(this.Module))
            {
                builder.Append(Properties.Resources.WindowFilterFormatStringModuleStart + this.Module + Properties.Resources.WindowFilterFormatStringEnd);
            }

            if (!string.IsNullOrEmpty(this.Tag))
            {
                builder.Append(Properties.Resources.WindowFilterFormatStringTagStart + this.Tag + Properties.Resources.WindowFilterFormatStringEnd);
            }

            if (this.ControlId.HasValue)
            {
                builder.Append(string.Format(Properties.Resources.WindowFilterFormatStringControlId, this.ControlId));
            }

            if (this.IgnoreGarmeVanWindows)
            {
                builder.Append(Properties.Resources.WindowFilterFormatStringIgnoreGarmeVanWindows);
            }

            // UseApplicationMainWindow is never printed, and child windows are only flagged here,
            // not listed.
            if (this.ChildWindows != null && this.ChildWindows.Filters.Length > 0)
            {
                builder.Append(Properties.Resources.WindowFilterFormatStringChildWindows);
            }

            // If no criterion was printed, a dedicated resource text is returned instead of an
            // empty string.
            if (builder.Length == 0)
            {
                return Properties.Resources.WindowFilterFormatStringEmptyMatchEverything;
            }

            return builder.ToString().Trim();
        }

        public string Application { get; set; }

        public ChildWindowFilter ChildWindows { get; set; }

        public string Class { get; set; }

        public long? ControlId { get; set; }

        public long Handle { get; set; }

        public bool IgnoreGarmeVanWindows { get; set; }

        public string Module { get; set; }

        public string Tag { get; set; }

        public string Title { get; set; }

        public bool UseApplicationMainWindow { get; set; }

        public int CompareTo(WindowFilter other)
        {
            // The operands are swapped so that a higher score sorts first: a filter scoring
            // 100010007 comes before one scoring 10004.
            return other.CalculateFilterValue().CompareTo(this.CalculateFilterValue());
        }

        /// <summary>
        /// Scores specificity. Tag and Application each add 100000000. Class, Title and Module each
        /// add 10000 plus their length. A ControlId, or a non-empty child filter list, adds 10000.
        /// For example, Application "x" with Title "Notepad" scores 100000000 + 10000 + 7 =
        /// 100010007, while Class "Edit" alone scores 10004.
        /// </summary>
        private int CalculateFilterValue()
        {
            var baseLengthValue = 10000;
            var stringTestValue = 0;
            // These checks test only for null, so an empty string still scores, unlike in
            // ToString, which skips empty values.
            if (this.Tag != null)
            {
                stringTestValue += 100000000;
            }

            if (this.Application != null)
            {
                stringTestValue += 100000000;
            }

            if (this.Class != null)
            {
                stringTestValue += this.Class.Length + baseLengthValue;
            }

            if (this.Title != null)
            {
                stringTestValue += this.Title.Length + baseLengthValue;
            }

            if (this.Module != null)
            {
                stringTestValue += this.Module.Length + baseLengthValue;
            }

            if (this.ControlId.HasValue)
            {
                stringTestValue += baseLengthValue;
            }

            if (this.ChildWindows != null && this.ChildWindows.Filters.Length > 0)
            {
                stringTestValue += baseLengthValue;
            }

            // Handle, IgnoreGarmeVanWindows and UseApplicationMainWindow add nothing to the score.
            return stringTestValue;
        }
    }
}
