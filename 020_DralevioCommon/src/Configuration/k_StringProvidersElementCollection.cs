/*
 * Basic-map configuration collection of string provider elements, written as stringProvider
 * children and keyed by each element's resolved Type, so entries naming the same type share one
 * key.
 */
using System;
using System.Configuration;
using Dralevio.Common.Text;

namespace Dralevio.Common.Configuration
{
  //=========================================================================
  public class k_StringProvidersElementCollection:
    k_ConfigurationElementCollection<k_StringProviderElement>
  {
    public const string StringProviderName = "stringProvider";

    public k_StringProvidersElementCollection() :
      base(StringProviderName, k_StringProviderElement.TypeName, ConfigurationElementCollectionType.BasicMap)
    {
    }

    protected override object GetElementKey(ConfigurationElement ak_Element)
    {
      return ((k_StringProviderElement)ak_Element).Type;
    }
  }
  //=========================================================================
}
