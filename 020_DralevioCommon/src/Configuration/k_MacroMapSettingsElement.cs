/*
 * System.Configuration form of the macromap element. Its properties are registered in a static
 * ConfigurationPropertyCollection returned from Properties, so the parser uses these
 * ConfigurationProperty objects. Resolvers is the default collection, so resolver children sit
 * directly under the element. Substitutions is a nested name/value collection, and
 * expandEnvironmentVars defaults to true.
 */
using System.Configuration;

namespace Dralevio.Common.Configuration
{
  // The <macromap> element.
  public class k_MacroMapSettingsElement : ConfigurationElement
  {
    public const string ExpandEnvironmentVarsName = "expandEnvironmentVars";
    public const string SubstitutionsName = "substitutions";

    public static readonly ConfigurationProperty ExpandEnvironmentVarsProp = new ConfigurationProperty(ExpandEnvironmentVarsName, typeof(bool), true);
    public static readonly ConfigurationProperty SubstitutionsProp = new ConfigurationProperty(SubstitutionsName, typeof(k_NameValueElementCollection));
    /// <summary>
    /// The null name combined with IsDefaultCollection makes the unnamed child elements land in
    /// this collection.
    /// </summary>
    public static readonly ConfigurationProperty ResolversProp = new ConfigurationProperty(null, typeof(k_ResolversElementCollection), null, ConfigurationPropertyOptions.IsDefaultCollection);

    private static readonly ConfigurationPropertyCollection mk_Properties = new ConfigurationPropertyCollection();

    /// <summary>
    /// Field initializers run before this body, so all three properties exist when they are added.
    /// It runs before any instance reads Properties.
    /// </summary>
    static k_MacroMapSettingsElement()
    {
      mk_Properties.Add(ResolversProp);
      mk_Properties.Add(ExpandEnvironmentVarsProp);
      mk_Properties.Add(SubstitutionsProp);
    }

    protected override ConfigurationPropertyCollection Properties
    {
      get
      {
        return mk_Properties;
      }
    }

    [ConfigurationProperty(ExpandEnvironmentVarsName, DefaultValue = true)]
    public bool ExpandEnvironmentVars
    {
      // The indexer takes the ConfigurationProperty object itself rather than looking the property
      // up by its string name.
      get { return (bool)base[ExpandEnvironmentVarsProp]; }
      set { base[ExpandEnvironmentVarsProp] = value; }
    }

    [ConfigurationProperty(null, IsDefaultCollection = true)]
    public k_ResolversElementCollection Resolvers
    {
      get { return (k_ResolversElementCollection)base[ResolversProp]; }
      set { base[ResolversProp] = value; }
    }

    [ConfigurationProperty(SubstitutionsName)]
    public k_NameValueElementCollection Substitutions
    {
      get { return (k_NameValueElementCollection)base[SubstitutionsProp]; }
      set { base[SubstitutionsProp] = value; }
    }
  }
}
