/*
 * Marks a list-valued property with the name of its repeated child element; the name is fixed at
 * construction, since the field is readonly.
 */
using System;

namespace Dralevio.Configuration
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ConfigurationListAttribute : Attribute
    {
        #region Members

        private readonly string ms_ElementName;

        #endregion

        #region Properties

        public string ElementName
        {
            get { return ms_ElementName; }
        }

        #endregion

        #region Constructors

        public ConfigurationListAttribute(string as_ElementName)
        {
            ms_ElementName = as_ElementName;
        }

        #endregion
    }
}
