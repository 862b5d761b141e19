/*
 * Configuration element with a single type attribute, converted between an assembly-qualified name
 * and a Type by k_TypeNameConverter.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using Dralevio.Common.Text;

namespace Dralevio.Common.Configuration
{
  //=========================================================================
  public class k_StringProviderElement:
    ConfigurationElement
  {
    public static readonly ConfigurationProperty TypeProp;
    private static readonly ConfigurationPropertyCollection mk_Properties;

    static k_StringProviderElement()
    {
      TypeProp = new ConfigurationProperty(TypeName,
        typeof(System.Type), null, new k_TypeNameConverter(), null,
        ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsKey);

      mk_Properties = new ConfigurationPropertyCollection();
      mk_Properties.Add(TypeProp);
    }

    protected override ConfigurationPropertyCollection Properties
    {
      get { return mk_Properties; }
    }

    /// <summary>
    /// The element's schema comes from the overridden Properties collection, where TypeProp is
    /// marked as required and as the key.
    /// </summary>
    [ConfigurationProperty(TypeName, IsRequired = false, IsKey = false)]
    [TypeConverter(typeof(k_TypeNameConverter))]
    public System.Type Type
    {
      get { return (System.Type)this[TypeProp]; }
      set { this[TypeProp] = value; }
    }

    public const string TypeName = "type";

    public k_StringProviderElement()
    {
    }

    public k_StringProviderElement(string as_Type)
    {
      // The string goes through the property's own converter, so an unresolvable name throws
      // ArgumentException here instead of storing null.
      Type = (Type)TypeProp.Converter.ConvertFromString(as_Type);
    }
  }
  //=========================================================================
}
