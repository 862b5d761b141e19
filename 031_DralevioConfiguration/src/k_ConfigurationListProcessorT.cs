/*
 * Reads and writes a list or array property as repeated child elements sharing one element name.
 * The constructor takes that name from the ConfigurationListAttribute and registers a single entry
 * definition for TValue under it. Each node with that name is read as one entry and appended to
 * the list by SetPropertyValue, and Write emits one element per entry.
 */
using System.Collections.Generic;
using System.Reflection;

using Dralevio.Configuration.ReaderWriter;

namespace Dralevio.Configuration
{
  public class k_ConfigurationListProcessorT<TValue> : k_ConfigurationElementProcessor
  {
    protected readonly k_ConfigurationProperty mk_EntryProperty;
    protected readonly string ms_ElementName;

    public k_ConfigurationListProcessorT(System.Type ak_ElementType, object[] ak_Attributes)
      : base(ak_ElementType, ak_Attributes)
    {
      // Re-create properties list, to be able to change the list in this processor only.
      mk_Properties = new Dictionary<string, k_ConfigurationProperty>(mk_Properties);

      // The attributes come from the list property itself, so its ConfigurationListAttribute
      // supplies the element name; without that attribute construction fails.
      ConfigurationListAttribute lk_ListAttribute = null;

      foreach (object lk_PropertyAttribute in ak_Attributes)
      {
          if (lk_PropertyAttribute is ConfigurationListAttribute)
          {
              lk_ListAttribute = lk_PropertyAttribute as ConfigurationListAttribute;
              break;
          }
      }

      if (lk_ListAttribute == null)
        {
          throw new k_ConfigurationErrorsException("ConfigurationList attribute missing on property of type " + GetType() + ".");
        }

      ms_ElementName = lk_ListAttribute.ElementName;

      // Create a virtual configuration property for the list:
      mk_EntryProperty = new k_ConfigurationProperty();
      mk_EntryProperty.Type = typeof(TValue);
      // Only the entry type's own ConfigurationElementAttribute decides whether entries are nested
      // elements, because no attributes are passed. For List<int> no processor type is found.
      mk_EntryProperty.ConfigurationElementProcessorType = GetConfigurationProcessorType(typeof(TValue), null);

      AddProperty(ms_ElementName, mk_EntryProperty);
    }

    internal override k_ConfigurationElementProcessor GetOrCreateProcessor(string as_PropertyName, k_ConfigurationProperty ak_Property)
    {
      // Create a new element processor object by reflection.
      Assembly lk_TargetAssembly = Assembly.GetAssembly(ak_Property.ConfigurationElementProcessorType);

      if (lk_TargetAssembly == null)
      {
        throw new k_ConfigurationErrorsException("Could not load assembly for class " + ak_Property.ConfigurationElementProcessorType.FullName + " of property " + as_PropertyName + ".");
      }

      object[] lk_Args = { ak_Property.Type, ak_Property.Attributes };

      return lk_TargetAssembly.CreateInstance(ak_Property.ConfigurationElementProcessorType.FullName, false, BindingFlags.Default, null, lk_Args, null, null) as k_ConfigurationElementProcessor;
    }

    /// <summary>
    /// Returns a fresh state on every call, plus a fresh processor for element entries, so each
    /// repeated node is read into its own object instead of overwriting a shared value.
    /// </summary>
    internal override k_PropertyState GetOrCreateState(string as_PropertyName, k_ConfigurationProperty ak_Property)
    {
      k_PropertyState lk_PropertyState = new k_PropertyState();
      lk_PropertyState.Property = ak_Property;

      if (!ak_Property.IsConfigurationElement)
      {
        return lk_PropertyState;
      }

      lk_PropertyState.ElementProcessor = GetOrCreateProcessor(as_PropertyName, ak_Property);

      return lk_PropertyState;
    }
    /// <summary>
    /// Appends instead of assigning: the target is the List&lt;TValue&gt; given to Read, and every
    /// entry read by ReadProperty arrives here.
    /// </summary>
    internal override void SetPropertyValue(object ak_Object, k_PropertyState ak_PropertyState, object ak_PropertyValue)
    {
        if (ak_PropertyState.Property != mk_EntryProperty)
        {
          throw new k_ConfigurationErrorsException("Unexpected value " + ak_PropertyValue + " of type " + ak_PropertyValue.GetType() + " in configuration dictionary.");
        }

        (ak_Object as List<TValue>).Add((TValue) ak_PropertyValue);
    }

    public override void Write(object ak_Object, IConfigurationElementWriter ak_Writer)
    {
      k_ConfigurationElementProcessor lk_ElementProcessor = GetOrCreateState(ms_ElementName, mk_EntryProperty).ElementProcessor;
      IEnumerable<TValue> lk_EntryEnumerable = ak_Object as IEnumerable<TValue>;

      // A null processor means the entries are plain values. Each one is wrapped in an element
      // named after the list and written by WriteValue with an empty name, so entries 1 and 2
      // under the name "port" produce two "port" elements.
      if (lk_ElementProcessor != null)
      {
        foreach (TValue lk_Entry in lk_EntryEnumerable)
        {
          object lk_EntryObject = lk_Entry;

          ak_Writer.WriteStartElement(ms_ElementName);
          lk_ElementProcessor.Write(lk_EntryObject, ak_Writer);
          ak_Writer.WriteEndElement();
        }
      }
      else
      {
        foreach (TValue lk_Entry in lk_EntryEnumerable)
        {
          object lk_EntryObject = lk_Entry;

          ak_Writer.WriteStartElement(ms_ElementName);
          WriteValue(ak_Writer, "", mk_EntryProperty, lk_EntryObject);
          ak_Writer.WriteEndElement();
        }
      }
    }
  }
}
