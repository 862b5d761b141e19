/*
 * Generic configuration collection whose children are created as TElement, named by a fixed
 * element name, and keyed by reading one named property through ElementInformation. The element
 * name, key property and collection type are fixed at construction, and the configuration system
 * reads them through the overrides while parsing. Typed indexers plus Add and Remove wrappers sit
 * on top of the protected Base... methods.
 */
using System;
using System.Configuration;

namespace Dralevio.Common.Configuration
{
  public class k_ConfigurationElementCollection<TElement> : ConfigurationElementCollection where TElement : ConfigurationElement, new()
  {
    private readonly string ms_ElementName;
    private readonly string ms_ElementKeyProperty;
    private readonly ConfigurationElementCollectionType me_CollectionType;

    /// <summary>
    /// The attribute-based constructor always yields an AddRemoveClearMap collection that takes its
    /// names from the two attributes.
    /// </summary>
    protected k_ConfigurationElementCollection(k_ConfigurationElementAttribute ak_ConfigurationElementAttribute, ConfigurationPropertyAttribute ak_ElementKeyPropertyAttribute)
    {
      if (ak_ConfigurationElementAttribute == null)
      {
        throw new ArgumentNullException(nameof(ak_ConfigurationElementAttribute));
      }
      if (null == ak_ElementKeyPropertyAttribute)
      {
        throw new ArgumentNullException(nameof(ak_ElementKeyPropertyAttribute));
      }
      ms_ElementName = ak_ConfigurationElementAttribute.Name;
      ms_ElementKeyProperty = ak_ElementKeyPropertyAttribute.Name;
      me_CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap; 
    }

    public k_ConfigurationElementCollection(string as_ElementName, string as_ElementKeyProperty, ConfigurationElementCollectionType ae_CollectionType)
    {
      // A null element name is rejected only for the add/remove/clear map types. BasicMap
      // collections may pass null here.
      if ((as_ElementName == null) && ((ae_CollectionType == ConfigurationElementCollectionType.AddRemoveClearMap) || (ae_CollectionType == ConfigurationElementCollectionType.AddRemoveClearMapAlternate)))
      {
        throw new ArgumentNullException(nameof(as_ElementName));
      }
      if (as_ElementKeyProperty == null)
      {
        throw new ArgumentNullException(nameof(as_ElementKeyProperty));
      }
      ms_ElementName = as_ElementName;
      ms_ElementKeyProperty = as_ElementKeyProperty;
      me_CollectionType = ae_CollectionType;
    }

    protected override string ElementName
    {
      get
      {
        return ms_ElementName;
      }
    }

    public override ConfigurationElementCollectionType CollectionType
    {
      get
      {
        return me_CollectionType;
      }
    }

    protected override ConfigurationElement CreateNewElement()
    {
      return new TElement();
    }

    protected override object GetElementKey(ConfigurationElement ak_Element)
    {
      // The key is whatever value the element holds in the configured key property, looked up by
      // name at run time.
      return ak_Element.ElementInformation.Properties[ms_ElementKeyProperty].Value;
    }

    /// <summary>
    /// Gets the TElement at the indicated position.
    /// </summary>
    /// <param name="ai_Index">The zero-based index position of the TElement to get or set.</param>
    public TElement this[Int32 ai_Index]
    {
      get
      {
        return (TElement) BaseGet(ai_Index);
      }
      set
      {
        // The setter removes the element at the index and inserts the new one at the same
        // position, keeping the order.
        BaseRemoveAt(ai_Index);
        BaseAdd(ai_Index, value);
      }
    }

    /// <summary>
    /// Gets the TElement at the specified key.
    /// </summary>
    /// <param name="as_Name">The name of the key.</param>
    public new TElement this[string as_Name]
    {
      get
      {
        return (TElement)BaseGet(as_Name);
      }
    }

    /// <summary>
    /// Gets the index of the given TElement.
    /// </summary>
    /// <param name="ak_TElement">The TElement to get the index for.</param>
    /// <returns>An integer index value.</returns>
    public int IndexOf(TElement ak_TElement)
    {
      return BaseIndexOf(ak_TElement);
    }

    /// <summary>
    /// Add a new TElement to collection.
    /// </summary>
    /// <param name="ak_TElement">The TElement to add to the collection.</param>
    public void Add(TElement ak_TElement)
    {
      BaseAdd(ak_TElement);
    }

    protected override void BaseAdd(ConfigurationElement ak_Element)
    {
      // Passes false for throwIfExists, so Add does not throw when an element with the same key is
      // already present.
      BaseAdd(ak_Element, false);
    }

    /// <summary>
    /// Remove an existing TElement from collection.
    /// </summary>
    /// <param name="ak_TElement">The instance of TElement to remove from the collection.</param>
    public void Remove(TElement ak_TElement)
    {
      Int32 li_Index = BaseIndexOf(ak_TElement);
      // Removing an instance that is not in the collection is a silent no-op.
      if (li_Index != -1)
      {
        BaseRemoveAt(li_Index);
      }
    }

    /// <summary>
    /// Remove an existing TElement from collection.
    /// </summary>
    /// <param name="ai_Index">The index at which to remove the TElement from the collection.</param>
    public void RemoveAt(Int32 ai_Index)
    {
      BaseRemoveAt(ai_Index);
    }

    /// <summary>
    /// Remove an existing TElement from collection.
    /// </summary>
    /// <param name="as_Name">The name of the TElement to remove from the collection.</param>
    public new void Remove(string as_Name)
    {
      // Removes by key through BaseRemove; the element's position plays no part.
      BaseRemove(as_Name);
    }

    /// <summary>
    /// Clears all elements from the collection.    
    /// </summary>
    public new void Clear()
    {
      BaseClear();
    }
  }
}
