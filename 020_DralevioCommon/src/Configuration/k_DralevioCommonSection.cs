/*
 * Configuration section handler for the dralevio.common section, exposing a macro map element and
 * a string table element. The static constructor builds both ConfigurationProperty objects and a
 * property collection, and the instance getters read through those same objects. Default reads the
 * section from the application configuration through ConfigurationManager. RefreshDefault makes
 * the next read reload it from disk, and GetByConfig reads it from a given Configuration object.
 * Default and GetByConfig return null when the section is absent or of another type.
 */
using System.Configuration;

//===========================================================================
namespace Dralevio.Common.Configuration
{
  //=========================================================================
  /// <summary>
  /// This is a configuration section handler for Dralevio.Common section.
  /// </summary>
  public class k_DralevioCommonSection:
    ConfigurationSection
  {
    /// <summary>
    /// Shared property descriptors, used as indexer keys by the getters below.
    /// </summary>
    public static readonly ConfigurationProperty MacroMapSettingsProp;
    public static readonly ConfigurationProperty StringTableSettingsProp;

    public const string SectionName = "dralevio.common";
    public const string MacroMapSettingsName = "macroMapSettings";
    public const string StringTableSettingsName = "stringTableSettings";

    private static readonly ConfigurationPropertyCollection mk_Properties;

    static k_DralevioCommonSection()
    {
      MacroMapSettingsProp = new ConfigurationProperty(
        MacroMapSettingsName, typeof(k_MacroMapSettingsElement), null,
        ConfigurationPropertyOptions.IsDefaultCollection);

      StringTableSettingsProp = new ConfigurationProperty(
        StringTableSettingsName, typeof(k_StringTableSettingsElement), null,
        ConfigurationPropertyOptions.IsDefaultCollection);

      mk_Properties = new ConfigurationPropertyCollection();
      mk_Properties.Add(MacroMapSettingsProp);
      mk_Properties.Add(StringTableSettingsProp);
    }

    public static k_DralevioCommonSection Default
    {
      get { return ConfigurationManager.GetSection(SectionName) as k_DralevioCommonSection; }
    }

    public static void RefreshDefault()
    {
      ConfigurationManager.RefreshSection(SectionName);
    }

    public static k_DralevioCommonSection GetByConfig(System.Configuration.Configuration ak_Configuration)
    {
      return ak_Configuration.GetSection(SectionName) as k_DralevioCommonSection;
    }

    public bool IsMacroMapEnabled
    {
      // The framework supplies an element object even when the XML lacks it, so actual presence in
      // the file is checked through ElementInformation.IsPresent.
      get { return MacroMapSettings != null && MacroMapSettings.ElementInformation.IsPresent; }
    }

    [ConfigurationProperty(MacroMapSettingsName, IsRequired = false)]
    public k_MacroMapSettingsElement MacroMapSettings
    {
      get { return (k_MacroMapSettingsElement)this[MacroMapSettingsProp]; }
    }

    [ConfigurationProperty(StringTableSettingsName, IsRequired = false, IsDefaultCollection = true)]
    public k_StringTableSettingsElement StringTableSettings
    {
      get { return (k_StringTableSettingsElement)this[StringTableSettingsProp]; }
    }
  }
  //=========================================================================
}
