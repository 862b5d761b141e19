/*
 * Describes one named automation as pass-through properties: a sequence of steps plus URL
 * filtering and block-page settings. The constructor gives starting values only to BlockPage,
 * Steps and Filter. BlockPageUrl, Filters and Name stay null until assigned.
 */
using System;

namespace GarmeVan.Configuration
{
    public class AutomationConfig
    {
        private bool blockPage;
        private string blockPageUrl;
        private UrlFilter filter;
        /// <summary>
        /// Filters is separate from the single Filter and is not filled by the constructor, so
        /// readers must allow null here.
        /// </summary>
        private UrlFilter[] filters;
        private string name;
        private AutomationStepConfig[] steps;

        /// <summary>
        /// A fresh instance has BlockPage true and a new default UrlFilter. Steps starts as an
        /// empty array rather than null, so it can be enumerated at once.
        /// </summary>
        public AutomationConfig()
        {
            BlockPage = true;
            Steps = Array.Empty<AutomationStepConfig>();
            Filter = new UrlFilter();
        }

        public bool BlockPage
        {
            get
            {
                return blockPage;
            }
            set
            {
                blockPage = value;
            }
        }

        public string BlockPageUrl
        {
            get
            {
                return blockPageUrl;
            }
            set
            {
                blockPageUrl = value;
            }
        }

        public UrlFilter Filter
        {
            get
            {
                return filter;
            }
            set
            {
                filter = value;
            }
        }

        public UrlFilter[] Filters
        {
            get
            {
                return filters;
            }
            set
            {
                filters = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public AutomationStepConfig[] Steps
        {
            get
            {
                return steps;
            }
            set
            {
                steps = value;
            }
        }
    }
}
