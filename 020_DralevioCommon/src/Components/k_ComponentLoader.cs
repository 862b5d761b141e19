/*
 * Loads components (type + arguments) and sets of them, from loader XML or by code, and activates
 * one set at a time: activating creates and initializes the set's components in order, with the
 * loader's service locator (and activates those that are IActivatable), and deactivates and disposes
 * the active ones that the new set does not hold.
 *
 * Loader XML (namespace http://schemas.dralevio.com/Pcf/LoaderConfig/2006):
 *   <Loader>
 *     <Component Id="..." Type="type name"><Arguments>...</Arguments></Component>
 *     <Set Id="..."><Component Id="..."/><Set Id="..."/><Exclude Component="..." Set="..."/></Set>
 *     <Activate Set="..."/>
 *   </Loader>
 * Arguments are deserialized as the type named by the component's ComponentConfigurationTypeAttribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Dralevio.Common.Components
{
  public class k_ComponentLoader : IComponentLoader
  {
    public const string Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006";

    private class k_ComponentEntry
    {
      internal Type mk_Type;
      internal object mk_Arguments;
      internal IComponent mk_Instance;
    }

    private class k_SetEntry
    {
      internal readonly List<string> mk_Components = new List<string>();
      internal readonly List<string> mk_Sets = new List<string>();
      internal readonly HashSet<string> mk_ExcludedComponents = new HashSet<string>();
      internal readonly HashSet<string> mk_ExcludedSets = new HashSet<string>();
    }

    private readonly IEventBroker mk_EventBroker;
    private readonly Dictionary<string, k_ComponentEntry> mk_Components = new Dictionary<string, k_ComponentEntry>();
    private readonly Dictionary<string, k_SetEntry> mk_Sets = new Dictionary<string, k_SetEntry>();
    private readonly List<string> mk_ActiveIds = new List<string>();

    public k_ComponentLoader(IEventBroker ak_EventBroker, IServiceLocator ak_ServiceLocator)
    {
      mk_EventBroker = ak_EventBroker;
      ServiceLocator = ak_ServiceLocator;
    }

    public string ActiveSetId { get; private set; }

    public IComponent[] ActiveComponents
    {
      get
      {
        lock (mk_Components)
          return mk_ActiveIds.Select(id => mk_Components[id].mk_Instance).Where(c => c != null).ToArray();
      }
    }

    public IServiceLocator ServiceLocator { get; set; }

    public IComponent[] GetActiveComponents(string as_SetId, bool ab_Recursive)
    {
      var lk_Ids = ab_Recursive ? ResolveSet(as_SetId, new HashSet<string>()) : GetSet(as_SetId).mk_Components;
      lock (mk_Components)
        return lk_Ids.Where(id => mk_ActiveIds.Contains(id)).Select(id => mk_Components[id].mk_Instance).ToArray();
    }

    public void LoadConfiguration(XmlElement ak_XmlElement)
    {
      foreach (XmlElement lk_Element in ak_XmlElement.ChildNodes.OfType<XmlElement>())
      {
        switch (lk_Element.LocalName)
        {
          case "Component":
            var lk_Type = Type.GetType(lk_Element.GetAttribute("Type"), true);
            var lk_ArgsElement = lk_Element.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Arguments");
            AddComponent(lk_Element.GetAttribute("Id"), lk_Type, lk_ArgsElement == null ? null : ReadArguments(lk_Type, lk_ArgsElement));
            break;
          case "Set":
            string ls_SetId = lk_Element.GetAttribute("Id");
            AddSet(ls_SetId);
            foreach (XmlElement lk_Item in lk_Element.ChildNodes.OfType<XmlElement>())
            {
              if (lk_Item.LocalName == "Component")
                AddComponentToSet(ls_SetId, lk_Item.GetAttribute("Id"));
              else if (lk_Item.LocalName == "Set")
                AddSetToSet(ls_SetId, lk_Item.GetAttribute("Id"));
              else if (lk_Item.LocalName == "Exclude")
              {
                if (lk_Item.HasAttribute("Component"))
                  ExcludeComponentFromSet(ls_SetId, lk_Item.GetAttribute("Component"));
                if (lk_Item.HasAttribute("Set"))
                  ExcludeSetFromSet(ls_SetId, lk_Item.GetAttribute("Set"));
              }
            }
            break;
          case "Activate":
            ActivateSet(lk_Element.GetAttribute("Set"));
            break;
        }
      }
    }

    private static object ReadArguments(Type ak_ComponentType, XmlElement ak_Arguments)
    {
      var lk_Attribute = (ComponentConfigurationTypeAttribute)Attribute.GetCustomAttribute(ak_ComponentType, typeof(ComponentConfigurationTypeAttribute));
      if (lk_Attribute == null)
        return null;
      var lk_Serializer = new XmlSerializer(lk_Attribute.Type, new XmlRootAttribute("Arguments") { Namespace = ak_Arguments.NamespaceURI });
      using (var lk_Reader = new XmlNodeReader(ak_Arguments))
        return lk_Serializer.Deserialize(lk_Reader);
    }

    public void LoadConfiguration(Stream ak_Stream)
    {
      var lk_Document = new XmlDocument { XmlResolver = null };
      lk_Document.Load(ak_Stream);
      LoadConfiguration(lk_Document.DocumentElement);
    }

    public void LoadConfiguration(TextReader ak_Reader)
    {
      var lk_Document = new XmlDocument { XmlResolver = null };
      lk_Document.Load(ak_Reader);
      LoadConfiguration(lk_Document.DocumentElement);
    }

    public void LoadConfiguration(string as_FilePath)
    {
      using (var lk_Stream = File.OpenRead(as_FilePath))
        LoadConfiguration(lk_Stream);
    }

    public void LoadConfigurationFromResource(Assembly ak_Assembly, string as_BaseName, string as_ResourceName)
    {
      using (var lk_Stream = ak_Assembly.GetManifestResourceStream(as_BaseName + "." + as_ResourceName))
      {
        if (lk_Stream == null)
          throw new FileNotFoundException("Resource not found", as_BaseName + "." + as_ResourceName);
        LoadConfiguration(lk_Stream);
      }
    }

    public void AddSet(string as_SetId)
    {
      if (!mk_Sets.ContainsKey(as_SetId))
        mk_Sets.Add(as_SetId, new k_SetEntry());
    }

    public void DeleteSet(string as_SetId) { mk_Sets.Remove(as_SetId); }

    public void AddToSet(string as_SetId, string[] ak_ComponentIds, string[] ak_SetIds)
    {
      foreach (var ls_Id in ak_ComponentIds ?? new string[0]) AddComponentToSet(as_SetId, ls_Id);
      foreach (var ls_Id in ak_SetIds ?? new string[0]) AddSetToSet(as_SetId, ls_Id);
    }

    public void DeleteAllFromSet(string as_SetId)
    {
      var lk_Set = GetSet(as_SetId);
      lk_Set.mk_Components.Clear();
      lk_Set.mk_Sets.Clear();
      lk_Set.mk_ExcludedComponents.Clear();
      lk_Set.mk_ExcludedSets.Clear();
    }

    public void ExcludeFromSet(string as_SetId, string[] ak_ComponentIds, string[] ak_SetIds)
    {
      foreach (var ls_Id in ak_ComponentIds ?? new string[0]) ExcludeComponentFromSet(as_SetId, ls_Id);
      foreach (var ls_Id in ak_SetIds ?? new string[0]) ExcludeSetFromSet(as_SetId, ls_Id);
    }

    public void AddComponentToSet(string as_SetId, string as_ComponentId) { GetSet(as_SetId).mk_Components.Add(as_ComponentId); }
    public void AddSetToSet(string as_SetId, string as_SetIdToAdd) { GetSet(as_SetId).mk_Sets.Add(as_SetIdToAdd); }
    public void ExcludeComponentFromSet(string as_SetId, string as_ComponentId) { GetSet(as_SetId).mk_ExcludedComponents.Add(as_ComponentId); }
    public void ExcludeSetFromSet(string as_SetId, string as_SetIdToRemove) { GetSet(as_SetId).mk_ExcludedSets.Add(as_SetIdToRemove); }

    private k_SetEntry GetSet(string as_SetId)
    {
      if (!mk_Sets.TryGetValue(as_SetId, out var lk_Set))
        throw new ArgumentException("Unknown component set \"" + as_SetId + "\"", nameof(as_SetId));
      return lk_Set;
    }

    /// <summary>The component ids of a set and its subsets, in order, less the excluded ones.</summary>
    private List<string> ResolveSet(string as_SetId, HashSet<string> ak_Visited)
    {
      var lk_Result = new List<string>();
      if (!ak_Visited.Add(as_SetId))
        return lk_Result;
      var lk_Set = GetSet(as_SetId);
      foreach (var ls_Id in lk_Set.mk_Components)
        if (!lk_Result.Contains(ls_Id))
          lk_Result.Add(ls_Id);
      foreach (var ls_SubSet in lk_Set.mk_Sets.Where(s => !lk_Set.mk_ExcludedSets.Contains(s)))
        foreach (var ls_Id in ResolveSet(ls_SubSet, ak_Visited))
          if (!lk_Result.Contains(ls_Id))
            lk_Result.Add(ls_Id);
      lk_Result.RemoveAll(id => lk_Set.mk_ExcludedComponents.Contains(id));
      return lk_Result;
    }

    public void ActivateSet(string as_SetId)
    {
      var lk_Ids = ResolveSet(as_SetId, new HashSet<string>());
      foreach (var ls_Id in mk_ActiveIds.Where(id => !lk_Ids.Contains(id)).Reverse().ToList())
        DeactivateComponent(ls_Id);
      foreach (var ls_Id in lk_Ids)
        ActivateComponent(ls_Id);
      ActiveSetId = as_SetId;
    }

    public void AddComponent(string as_ComponentId, Type ak_Type, object ak_Arguments)
    {
      lock (mk_Components)
        mk_Components[as_ComponentId] = new k_ComponentEntry { mk_Type = ak_Type, mk_Arguments = ak_Arguments };
    }

    public void DeleteComponent(string as_ComponentId)
    {
      DeactivateComponent(as_ComponentId);
      lock (mk_Components)
        mk_Components.Remove(as_ComponentId);
    }

    public void AddAndActivateComponent(string as_ComponentId, Type ak_Type, object ak_Arguments)
    {
      AddComponent(as_ComponentId, ak_Type, ak_Arguments);
      ActivateComponent(as_ComponentId);
    }

    public bool ActivateComponent(string as_ComponentId)
    {
      k_ComponentEntry lk_Entry;
      lock (mk_Components)
      {
        if (!mk_Components.TryGetValue(as_ComponentId, out lk_Entry))
          return false;
        if (mk_ActiveIds.Contains(as_ComponentId))
          return true;
      }
      var lk_Component = (IComponent)Activator.CreateInstance(lk_Entry.mk_Type);
      lk_Component.Initialize(ServiceLocator, lk_Entry.mk_Arguments);
      (lk_Component as IActivatable)?.Activate();
      lock (mk_Components)
      {
        lk_Entry.mk_Instance = lk_Component;
        mk_ActiveIds.Add(as_ComponentId);
      }
      return true;
    }

    public void DeactivateComponent(string as_ComponentId)
    {
      k_ComponentEntry lk_Entry;
      lock (mk_Components)
      {
        if (!mk_ActiveIds.Remove(as_ComponentId))
          return;
        lk_Entry = mk_Components[as_ComponentId];
      }
      (lk_Entry.mk_Instance as IActivatable)?.Deactivate();
      lk_Entry.mk_Instance?.Dispose();
      lk_Entry.mk_Instance = null;
    }
  }
}
