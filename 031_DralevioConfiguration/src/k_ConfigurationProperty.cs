using System;
using System.ComponentModel;
using System.Configuration;
using System.Reflection;

namespace Dralevio.Configuration
{
    /// <summary>
    /// The definition of one configuration property: its type, default, required flag,
    /// converter, validator, element processor type and accessors.
    /// </summary>
    public class k_ConfigurationProperty
    {
        public k_ConfigurationProperty()
        {
        }

        public k_ConfigurationProperty(Type ak_Type, object ak_DefaultValue, bool ab_DefaultDefined, bool ab_Required,
            TypeConverter ak_TypeConverter, ConfigurationValidatorBase ak_Validator, Type ak_ProcessorType,
            MethodInfo ak_Setter, MethodInfo ak_Getter, object[] ak_Attributes)
        {
            Type = ak_Type;
            DefaultValue = ak_DefaultValue;
            DefaultValueDefined = ab_DefaultDefined;
            IsRequired = ab_Required;
            TypeConverter = ak_TypeConverter;
            Validator = ak_Validator;
            ConfigurationElementProcessorType = ak_ProcessorType;
            SetMethod = ak_Setter;
            GetMethod = ak_Getter;
            Attributes = ak_Attributes;
        }

        public Type Type { get; set; }
        public object DefaultValue { get; }
        public bool DefaultValueDefined { get; }
        public bool IsRequired { get; }
        public TypeConverter TypeConverter { get; }
        public ConfigurationValidatorBase Validator { get; }
        public Type ConfigurationElementProcessorType { get; set; }
        public MethodInfo SetMethod { get; set; }
        public MethodInfo GetMethod { get; set; }
        public object[] Attributes { get; }

        public bool IsConfigurationElement
        {
            get { return ConfigurationElementProcessorType != null; }
        }

        public object GetValue(object ak_Object)
        {
            return GetMethod.Invoke(ak_Object, null);
        }
    }
}
