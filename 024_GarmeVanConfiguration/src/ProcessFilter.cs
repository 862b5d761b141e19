/*
 * Decides whether a process matches a filter, by its name or by its module file path. Module and
 * Name are plain strings. Each is turned into a TextScanner on first read of its scanner property
 * and cached. IsMatching tries the name scanner first and the module scanner second, and Equals
 * compares the two strings.
 */
using Newtonsoft.Json;
using GarmeVan.Common.Module;

namespace GarmeVan.Configuration
{
    public class ProcessFilter
    {
        #region Field(s)

#pragma warning disable CS0414

        /// <summary>
        /// These are built lazily by the scanner properties and then kept, so setting Module or
        /// Name after a scanner exists does not rebuild it.
        /// </summary>
        private TextScanner _moduleTextScanner = null;
        private TextScanner _nameTextScanner = null;

#pragma warning restore CS0414

        private string _module;
        private string _name;

        #endregion

        #region Property

        [JsonIgnore]
        public TextScanner ModuleTextScanner
        {
            get
            {
                // Stays null while Module is null or empty, so the ?. in IsMatching yields null
                // and the module test fails.
                if (_moduleTextScanner == null && !string.IsNullOrEmpty(this.Module))
                    _moduleTextScanner = new TextScanner(this.Module, false);

                return _moduleTextScanner;
            }
        }
        [JsonIgnore]
        public TextScanner NameTextScanner
        {
            get
            {
                if (_nameTextScanner == null && !string.IsNullOrEmpty(this.Name))
                    _nameTextScanner = new TextScanner(this.Name, false);

                return _nameTextScanner;
            }
        }

        public string Module
        {
            get
            {
                return _module;
            }
            set
            {
                _module = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        #endregion

        #region Method(s)

        public bool IsMatching(
            string processName, 
            string moduleFilePath)
        {
            // The == true turns a null scanner into false. An exception from the name scanner is
            // not caught here; in the module check below, any exception counts as no match.
            if (this.NameTextScanner?.IsMatch(processName) == true)
                return true;

            try
            {
                if (this.ModuleTextScanner?.IsMatch(moduleFilePath) == true)
                    return true;
            }
            catch { }

            return false;
        }

        public bool Equals(
            ProcessFilter other)
        {
            if (other == null)
                return false;

            // Reference shortcut before the field check, where two null strings also count as
            // equal.
            if (other == this)
                return true;

            return this.Module == other.Module &&
                   this.Name == other.Name;
        }

        #endregion
    }
}
