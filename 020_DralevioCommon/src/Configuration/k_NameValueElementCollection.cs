/*
 * Map collection of name/value elements, with children named "add" by default or by the given
 * element name, and keyed by the element's Name property.
 */
using System.Configuration;

namespace Dralevio.Common.Configuration
{
  public class k_NameValueElementCollection : k_ConfigurationElementCollection<k_NameValueConfigurationElement>
  {
    public k_NameValueElementCollection() : base("add", "name", ConfigurationElementCollectionType.BasicMap) { }

    public k_NameValueElementCollection(string as_ElementName) : base(as_ElementName, "name", ConfigurationElementCollectionType.BasicMap) { }

    protected override object GetElementKey(ConfigurationElement ak_Element)
    {
      // Reads the key from the typed Name property instead of looking it up by name through
      // ElementInformation.
      k_NameValueConfigurationElement lk_Element = (k_NameValueConfigurationElement)ak_Element;
      return lk_Element.Name;
    }
  }
}
