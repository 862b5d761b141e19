/*
 * Describes a configurable property: an optional name, an optional default value and whether it is
 * required, set through the constructor or named attribute arguments.
 */
using System;

namespace Dralevio.Configuration
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ConfigurationPropertyAttribute : Attribute
    {
        #region Members

        private string ms_Name;
        private object mk_DefaultValue;
        private bool mb_DefaultValueDefined;
        private bool mb_IsRequired;

        #endregion

        #region Properties

        public string Name
        {
            get { return ms_Name; }
        }

        public object DefaultValue
        {
            get { return mk_DefaultValue; }
            // Setting DefaultValue, even to null, marks it as defined, so DefaultValueDefined
            // tells an explicit null default apart from no default at all.
            set
            {
                mk_DefaultValue = value;
                mb_DefaultValueDefined = true;
            }
        }

        public bool DefaultValueDefined
        {
            get { return mb_DefaultValueDefined; }
        }

        public bool IsRequired
        {
            get { return mb_IsRequired; }
            set { mb_IsRequired = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves Name null and IsRequired false.
        /// </summary>
        public ConfigurationPropertyAttribute()
        {
        }

        public ConfigurationPropertyAttribute(string as_Name)
        {
            ms_Name = as_Name;
        }

        #endregion
    }
}
