/*
 * Basic-map configuration collection of resolver elements, written as resolver children and keyed
 * by each element's resolved Type, so two entries resolving to the same type share one key.
 */
using System;
using System.Configuration;
using Dralevio.Common.Text;

namespace Dralevio.Common.Configuration
{
  //=========================================================================
  public class k_ResolversElementCollection:
    k_ConfigurationElementCollection<k_ResolverElement>
  {
    public const string ResolverName = "resolver";

    public k_ResolversElementCollection():
      base(ResolverName, k_ResolverElement.TypeName, ConfigurationElementCollectionType.BasicMap)
    {
    }

    protected override object GetElementKey(ConfigurationElement ak_Element)
    {
      return ((k_ResolverElement)ak_Element).Type;
    }
  }
  //=========================================================================
}
