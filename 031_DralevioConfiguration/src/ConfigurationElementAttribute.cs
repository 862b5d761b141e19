/*
 * Attribute for classes that stores an optional Type; the parameterless constructor leaves Type
 * null, so anything reading the attribute must handle that case.
 */
using System;

namespace Dralevio.Configuration
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class ConfigurationElementAttribute : Attribute
    {
        #region Members

        private Type mk_Type;

        #endregion

        #region Properties

        public Type Type
        {
            get { return mk_Type; }
        }

        #endregion

        #region Constructors

        public ConfigurationElementAttribute()
        {
        }

        public ConfigurationElementAttribute(Type ak_Type)
        {
            mk_Type = ak_Type;
        }

        #endregion
    }
}
