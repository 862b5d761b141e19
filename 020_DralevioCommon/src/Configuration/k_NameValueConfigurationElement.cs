/*
 * Name/value pair element in which name is the required key and both attributes default to an
 * empty string. Its properties are registered statically, like the macromap element's.
 */
using System.Configuration;

namespace Dralevio.Common.Configuration
{
  public class k_NameValueConfigurationElement : ConfigurationElement
  {
    private static readonly ConfigurationPropertyCollection mk_Properties = new ConfigurationPropertyCollection();

    public const string NameName = "name";
    public const string ValueName = "value";

    /// <summary>
    /// IsKey makes name the identity used by keyed collections. IsRequired makes a missing name
    /// attribute an error during parsing.
    /// </summary>
    public static readonly ConfigurationProperty NameProp = new ConfigurationProperty(NameName, typeof(string), string.Empty, ConfigurationPropertyOptions.IsKey | ConfigurationPropertyOptions.IsRequired);
    public static readonly ConfigurationProperty ValueProp = new ConfigurationProperty(ValueName, typeof(string), string.Empty, ConfigurationPropertyOptions.None);

    public k_NameValueConfigurationElement() { }

    public k_NameValueConfigurationElement(string as_Name, string as_Value)
    {
      // Setting Name and Value here writes through the same property indexer the parser uses.
      this.Name = as_Name;
      this.Value = as_Value;
    }

    /// <summary>
    /// NameProp and ValueProp are initialized before this body runs, so neither is null when added.
    /// </summary>
    static k_NameValueConfigurationElement()
    {
      mk_Properties.Add(NameProp);
      mk_Properties.Add(ValueProp);
    }

    protected override ConfigurationPropertyCollection Properties
    {
      get
      {
        return mk_Properties;
      }
    }

    [ConfigurationProperty(NameName, IsRequired = true, IsKey = true, DefaultValue = "")]
    public string Name
    {
      get { return (string)base[NameProp]; }
      set { base[NameProp] = value; }
    }

    [ConfigurationProperty(ValueName, IsRequired = false, DefaultValue = "")]
    public string Value
    {
      get { return (string)base[ValueProp]; }
      set { base[ValueProp] = value; }
    }
  }
}
