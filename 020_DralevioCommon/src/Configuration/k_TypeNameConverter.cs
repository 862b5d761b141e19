/*
 * Configuration converter between type names and Type objects, used for the type attributes of the
 * string loader and string provider elements.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using Dralevio.Collections;

namespace Dralevio.Common.Configuration
{
  //=========================================================================
  public class k_TypeNameConverter:
    ConfigurationConverterBase
  {
    public override object ConvertFrom(ITypeDescriptorContext ak_Context,
      System.Globalization.CultureInfo ak_Culture, object ak_Value)
    {
      // Resolved ignoring case; without an assembly qualifier, Type.GetType searches only the
      // calling assembly and the core library, and a failed lookup becomes an ArgumentException.
      Type lk_Type = Type.GetType((string)ak_Value, false, true);
      if (lk_Type == null)
      {
        throw new ArgumentException("Type " + (string)ak_Value + " cannot_be_resolved");
      }
      return lk_Type;
    }

    public override object ConvertTo(ITypeDescriptorContext ak_Context,
      System.Globalization.CultureInfo ak_Culture, object ak_Value, Type ak_DestinationType)
    {
      if (ak_Value == null)
      {
        return null;
      }
      // Writes the assembly-qualified name, which ConvertFrom can read back; null stays null.
      return ((Type)ak_Value).AssemblyQualifiedName;
    }
  }
  //=========================================================================
}
