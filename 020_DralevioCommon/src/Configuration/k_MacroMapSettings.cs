/*
 * Plain settings form of the macro map, described by attributes rather than by
 * ConfigurationElement overrides. The constructor sets defaults: an empty resolver list, an empty
 * substitution resolver and environment expansion turned on.
 */
using System.Collections.Generic;
using Dralevio.Configuration;

namespace Dralevio.Common.Configuration
{
  /// <summary>
  /// The macro mapping settings including substitutions, global environment variables and macro resolvers
  /// </summary>
  [ConfigurationElement]
  public class k_MacroMapSettings
  {
    private List<k_ResolverSettings> mk_DynamicResolverList;
    private k_ResolverSettings mk_SubstitutionResolver;
    private bool mb_ExpandEnvironment;

    /// <summary>
    /// Constructor
    /// </summary>
    public k_MacroMapSettings()
    {
      // These defaults mean a new instance never starts with null members; the setters can still
      // assign null later.
      mk_DynamicResolverList = new List<k_ResolverSettings>();
      mk_SubstitutionResolver = new k_ResolverSettings();
      mb_ExpandEnvironment = true;
    }

    /// <summary>
    /// Resolver settings
    /// </summary>
    [ConfigurationProperty("")]
    [ConfigurationList("resolver")]
    public List<k_ResolverSettings> DynamicResolverList
    {
      get
      {
        return mk_DynamicResolverList;
      }
      set
      {
        // Replaces the whole list reference rather than copying items into the existing list.
        mk_DynamicResolverList = value;
      }
    }

    /// <summary>
    /// Substitutions
    /// </summary>
    [ConfigurationProperty("substitutions")]
    public k_ResolverSettings SubstitutionResolver
    {
      get
      {
        return mk_SubstitutionResolver;
      }
      set
      {
        mk_SubstitutionResolver = value;
      }
    }

    /// <summary>
    /// True if environment variables should be expanded automatically
    /// </summary>
    [ConfigurationProperty]
    public bool ExpandEnvironment
    {
      get
      {
        return mb_ExpandEnvironment;
      }
      set
      {
        mb_ExpandEnvironment = value;
      }
    }
  }
}
