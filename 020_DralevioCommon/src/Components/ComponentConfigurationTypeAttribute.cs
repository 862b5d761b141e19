/*
 * Class-level attribute that records a configuration type for a component; the parameterless form
 * sets that type to k_ArgumentsDictionary.
 */
using System;

namespace Dralevio.Common.Components
{
  [AttributeUsage(AttributeTargets.Class)]
  public class ComponentConfigurationTypeAttribute:
    Attribute
  {
    private readonly Type mk_Type;
    
    public ComponentConfigurationTypeAttribute():
      this(typeof(k_ArgumentsDictionary))
    {
    }
    
    public ComponentConfigurationTypeAttribute(Type ak_Type)
    {
      mk_Type = ak_Type;
    }

    public Type Type
    {
      get { return mk_Type; }
    }
  }

}
