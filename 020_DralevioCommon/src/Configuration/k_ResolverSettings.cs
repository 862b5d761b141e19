/*
 * Plain settings class, marked with the ConfigurationElement attribute, holding a resolver type
 * name, an optional assembly file path and a dictionary of macro mappings read from add entries
 * with name and value attributes. LoadType turns these settings into a Type by the same rules as
 * k_ResolverElement.LoadType, except that it returns null instead of throwing when no exported
 * type fits.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dralevio.Common.Configuration;
using Dralevio.Configuration;
using System.IO;

namespace Dralevio.Common.Configuration
{
  //=========================================================================
  [ConfigurationElement]
  public class k_ResolverSettings
  {
    //-----------------------------------------------------------------------
    /// <summary>
    /// Creates type based on type name and assembly file name. If specified
    /// file name is not rooted it is resolved relative to the directory of
    /// this assembly. If no type name is given, the first exported type
    /// assignable to the base type is returned, or null if there is none.
    /// </summary>
    public static Type LoadType(k_ResolverSettings ak_Settings, Type ak_BaseType)
    {
      // ak_Settings must not be null; a name containing a comma is treated as assembly-qualified
      // and resolved without the file path.
      string typeName = ak_Settings.ResolverType;
      if (!String.IsNullOrEmpty(typeName) &&
        typeName.IndexOf(',') != -1)
      {
        return Type.GetType(typeName, true, true);
      }

      Assembly lk_Assembly = null;
      string ls_AssemblyFileName = ak_Settings.FilePath;
      Assembly lk_CurrentAssembly = typeof(k_ResolverSettings).Assembly;
      if (String.IsNullOrEmpty(ls_AssemblyFileName))
      {
        lk_Assembly = lk_CurrentAssembly;
      }
      else
      {
        if (!Path.IsPathRooted(ls_AssemblyFileName))
        {
          var baseUri = new Uri(lk_CurrentAssembly.CodeBase);
          ls_AssemblyFileName = Path.GetFullPath(
            Path.Combine(Path.GetDirectoryName(baseUri.LocalPath), ls_AssemblyFileName));
        }
        // A relative path has already been resolved against this assembly's directory before
        // loading.
        lk_Assembly = Assembly.LoadFrom(ls_AssemblyFileName);
      }

      if (!String.IsNullOrEmpty(typeName))
      {
        return lk_Assembly.GetType(typeName, true, true);
      }

      foreach (Type type in lk_Assembly.GetExportedTypes())
      {
        if (ak_BaseType.IsAssignableFrom(type))
        {
          return type;
        }
      }
      // Returns null rather than throwing when no exported type fits, so callers must check the
      // result.
      return null;
    }

    private string ms_ResolverType;
    private string ms_FilePath;
    private Dictionary<string, string> mk_MacroMappings;

    public k_ResolverSettings()
    {
      mk_MacroMappings = new Dictionary<string, string>();
    }

    /// <summary>
    /// True only when no type name was set at all; an empty string counts as not static.
    /// </summary>
    public bool IsStatic
    {
      get { return ms_ResolverType == null; }
    }

    [ConfigurationProperty("type")]
    public string ResolverType
    {
      set { ms_ResolverType = value; }
      get { return ms_ResolverType; }
    }

    [ConfigurationProperty("file")]
    public string FilePath
    {
      set { ms_FilePath = value; }
      get { return ms_FilePath; }
    }

    /// <summary>
    /// The constructor supplies an empty dictionary, so this is never null unless the setter
    /// assigns null.
    /// </summary>
    [ConfigurationProperty("")]
    [ConfigurationDictionary("add", "name", "value")]
    public Dictionary<string, string> MacroMappings
    {
      set { mk_MacroMappings = value; }
      get { return mk_MacroMappings; }
    }
  }
  //=========================================================================
}
