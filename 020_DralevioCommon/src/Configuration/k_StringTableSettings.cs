/*
 * Plain settings class, marked with the ConfigurationElement attribute, holding a fallback locale
 * identifier and a list of type names read from StringProviderType entries inside a
 * StringProviderTypes element.
 */
using System.Collections.Generic;
using Dralevio.Common.Configuration;
using Dralevio.Configuration;

namespace Dralevio.Common.Configuration
{
  //=========================================================================
  [ConfigurationElement]
  public class k_StringTableSettings
  {
    private int mi_FallbackLcid;
    /// <summary>
    /// No list is created here, so StringLoaderTypeNames stays null until it is assigned.
    /// </summary>
    private List<string> mk_StringLoaderTypeNames;

    [ConfigurationProperty]
    public int FallbackLcid
    {
      get { return mi_FallbackLcid; }
      set { mi_FallbackLcid = value; }
    }

    [ConfigurationProperty("StringProviderTypes")]
    [ConfigurationList("StringProviderType")]
    public List<string> StringLoaderTypeNames
    {
      get { return mk_StringLoaderTypeNames; }
      set { mk_StringLoaderTypeNames = value; }
    }
  }
  //=========================================================================
}
