/*
 * Basic-map configuration collection of string loader elements, written as stringLoader children
 * and keyed by each element's resolved Type, so entries naming the same type share one key.
 */
using System;
using System.Configuration;
using Dralevio.Common.Text;

namespace Dralevio.Common.Configuration
{
  //=========================================================================
  public class k_StringLoadersElementCollection:
    k_ConfigurationElementCollection<k_StringLoaderElement>
  {
    public const string StringLoaderName = "stringLoader";

    public k_StringLoadersElementCollection() :
      base(StringLoaderName, k_StringLoaderElement.TypeName, ConfigurationElementCollectionType.BasicMap)
    {
    }

    protected override object GetElementKey(ConfigurationElement ak_Element)
    {
      return ((k_StringLoaderElement)ak_Element).Type;
    }
  }
  //=========================================================================
}
