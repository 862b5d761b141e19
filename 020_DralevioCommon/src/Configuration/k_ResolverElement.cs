/*
 * Configuration element describing a string macro resolver by a required type attribute, an
 * optional file attribute naming an assembly, and a default collection of name/value variables.
 * The type attribute goes through a nested converter that needs the element being read or written.
 * DeserializeElement and SerializeElement therefore set the shared Default converter's parent for
 * the duration of the base call and clear it afterwards. The file attribute is read first so the
 * converter can search the named assembly. LoadType can also be called directly to resolve a type
 * from a name and an optional assembly file.
 */
using System;
using System.Reflection;
using System.Configuration;
using System.ComponentModel;
using System.IO;
using System.Xml;
using Dralevio.Common.Text;

namespace Dralevio.Common.Configuration
{
  //=========================================================================
  public class k_ResolverElement:
    ConfigurationElement
  {
    //-----------------------------------------------------------------------
    /// <summary>
    /// Creates type based on type name and assembly file name. If specified
    /// file name is not rooted it is resolved relative to the directory of
    /// this assembly. If no type name is given, the first exported type
    /// assignable to the base type is returned.
    /// </summary>
    public static Type LoadType(string as_TypeName, string as_AssemblyFileName, Type ak_BaseType)
    {
      // A comma marks an assembly-qualified name such as "Ns.MyResolver, MyAssembly"; it is
      // resolved directly by Type.GetType, ignoring case, throwing on failure and disregarding the
      // file.
      if (!String.IsNullOrEmpty(as_TypeName) &&
        as_TypeName.IndexOf(',') != -1)
      {
        return Type.GetType(as_TypeName, true, true);
      }

      Assembly lk_Assembly = null;
      Assembly lk_CurrentAssembly = typeof(k_ResolverElement).Assembly;
      // With no file, the type is looked up in this assembly.
      if (String.IsNullOrEmpty(as_AssemblyFileName))
      {
        lk_Assembly = lk_CurrentAssembly;
      }
      else
      {
        if (!Path.IsPathRooted(as_AssemblyFileName))
        {
          // CodeBase is a URI, so LocalPath turns it into a file path; for example, with this
          // assembly in directory D and file plugins\r.dll, the assembly D\plugins\r.dll is
          // loaded.
          var baseUri = new Uri(lk_CurrentAssembly.CodeBase);
          as_AssemblyFileName = Path.GetFullPath(
            Path.Combine(Path.GetDirectoryName(baseUri.LocalPath), as_AssemblyFileName));
        }
        lk_Assembly = Assembly.LoadFrom(as_AssemblyFileName);
      }

      if (!String.IsNullOrEmpty(as_TypeName))
      {
        // A plain type name is looked up in the chosen assembly, ignoring case and throwing when
        // it is missing.
        return lk_Assembly.GetType(as_TypeName, true, true);
      }

      // With no type name, the first exported type assignable to the base type is returned, in
      // whatever order GetExportedTypes yields; if none matches, TypeLoadException is thrown,
      // whereas k_ResolverSettings.LoadType returns null.
      foreach (Type type in lk_Assembly.GetExportedTypes())
      {
        if (ak_BaseType.IsAssignableFrom(type))
        {
          return type;
        }
      }
      throw new TypeLoadException("Type " + as_TypeName + " could not be loaded from assembly " + as_AssemblyFileName);
    }

    //-----------------------------------------------------------------------
    internal class k_TypeConverter:
      ConfigurationConverterBase
    {
      /// <summary>
      /// Element currently being read or written; it is set and cleared around the base calls below
      /// and is null otherwise.
      /// </summary>
      internal k_ResolverElement mk_Parent;

      public override object ConvertTo(ITypeDescriptorContext ak_Context, System.Globalization.CultureInfo ak_Culture,
        object ak_Value, Type ak_DestinationType)
      {
        // Outside those calls there is no parent, so both conversions yield null.
        if (mk_Parent == null)
        {
          return null;
        }
        // The incoming value is not used; the parent's Type is written assembly-qualified when
        // there is no file so Type.GetType can read it back, and as a full name when reading will
        // search the file's assembly.
        if (String.IsNullOrEmpty(mk_Parent.File))
        {
          return mk_Parent.Type.AssemblyQualifiedName;
        }
        return mk_Parent.Type.FullName;
      }

      public override object ConvertFrom(ITypeDescriptorContext ak_Context, System.Globalization.CultureInfo ak_Culture,
        object ak_Value)
      {
        if (mk_Parent == null)
        {
          return null;
        }
        // The parent's File must already be set, which DeserializeElement ensures; an empty type
        // name falls back to the first exported IStringMacroResolver.
        return k_ResolverElement.LoadType((string)ak_Value, mk_Parent.File, typeof(IStringMacroResolver));
      }

      protected k_TypeConverter(): base()
      {
      }

      internal static readonly k_TypeConverter Default = new k_TypeConverter();
    }

    public static readonly ConfigurationProperty VariablesProp;
    public static readonly ConfigurationProperty FileProp;
    public static readonly ConfigurationProperty TypeProp;
    private static readonly ConfigurationPropertyCollection mk_Properties;

    //-----------------------------------------------------------------------
    static k_ResolverElement()
    {
      // Marked as the default collection, so variable entries appear as direct children of the
      // resolver element.
      VariablesProp = new ConfigurationProperty(null, typeof(k_NameValueElementCollection),
        null, ConfigurationPropertyOptions.IsDefaultCollection);

      FileProp = new ConfigurationProperty(FileName,
        typeof(string), String.Empty);
 
      // The type attribute is required and serves as the element key; its values go through the
      // shared converter instance.
      TypeProp = new ConfigurationProperty(TypeName,
        typeof(Type), null, k_TypeConverter.Default, null,
        ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsKey);

      mk_Properties = new ConfigurationPropertyCollection();
      mk_Properties.Add(TypeProp);
      mk_Properties.Add(FileProp);
      mk_Properties.Add(VariablesProp);
    }

    protected override ConfigurationPropertyCollection Properties
    {
      get { return mk_Properties; }
    }

    protected override void DeserializeElement(XmlReader ak_Reader, bool ab_SerializeCollectionKey)
    {
      // File is assigned before base deserialization so that the type converter already sees it,
      // even when the type attribute comes before file in the XML.
      string ls_File = ak_Reader.GetAttribute(FileName);
      if (ls_File != null)
      {
        this[FileProp] = ls_File;
      }
      k_TypeConverter.Default.mk_Parent = this;
      try
      {
        base.DeserializeElement(ak_Reader, ab_SerializeCollectionKey);
      }
      finally
      {
        // The parent is cleared even when deserialization throws, so no element stays attached to
        // the shared converter.
        k_TypeConverter.Default.mk_Parent = null;
      }
    }

    protected override bool SerializeElement(XmlWriter ak_Writer, bool ab_SerializeCollectionKey)
    {
      k_TypeConverter.Default.mk_Parent = this;
      try
      {
        return base.SerializeElement(ak_Writer, ab_SerializeCollectionKey);
      }
      finally
      {
        k_TypeConverter.Default.mk_Parent = null;
      }
    }

    public const string FileName = "file";
    public const string TypeName = "type";

    [ConfigurationProperty(FileName)]
    public string File
    {
      get { return (string)this[FileProp]; }
      set { this[FileProp] = value; }
    }

    [ConfigurationProperty(TypeName, IsRequired = true, IsKey = true)]
    [TypeConverter(typeof(k_TypeConverter))]
    public Type Type
    {
      get { return (Type)this[TypeProp]; }
      set { this[TypeProp] = value; }
    }

    [ConfigurationProperty(null, IsDefaultCollection = true, IsRequired = false)]
    public k_NameValueElementCollection Variables
    {
      get { return (k_NameValueElementCollection)this[VariablesProp]; }
      set { this[VariablesProp] = value; }
    }
  }
  //=========================================================================
}
