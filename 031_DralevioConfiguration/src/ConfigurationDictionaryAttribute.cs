/*
 * Marks a dictionary-valued property with the entry element name and the names for each entry's
 * key and value; k_ConfigurationDictionaryProcessorT reads them from the property's attributes to
 * build its entry properties.
 */
using System;

namespace Dralevio.Configuration
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ConfigurationDictionaryAttribute : Attribute
    {
        #region Members

        private string ms_ElementName;
        private string ms_KeyName;
        private string ms_ValueName;

        #endregion

        #region Properties

        public string ElementName
        {
            get { return ms_ElementName; }
        }

        public string KeyName
        {
            get { return ms_KeyName; }
        }

        public string ValueName
        {
            get { return ms_ValueName; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// With two arguments the value name is string.Empty, which the dictionary processor then
        /// uses both as the value's property name and as the entry processor's forward property
        /// name.
        /// </summary>
        public ConfigurationDictionaryAttribute(string as_ElementName, string as_KeyName) :
            this(as_ElementName, as_KeyName, string.Empty)
        {
        }

        public ConfigurationDictionaryAttribute(
            string as_ElementName,
            string as_KeyName,
            string as_ValueName)
        {
            ms_ElementName = as_ElementName;
            ms_KeyName = as_KeyName;
            ms_ValueName = as_ValueName;
        }

        #endregion
    }
}
