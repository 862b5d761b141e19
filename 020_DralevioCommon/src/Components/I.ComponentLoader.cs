/*
 * Loads component definitions from XML configuration and arranges component ids into named sets,
 * which may contain other sets and exclude members. ActivateSet activates a set, and ActiveSetId
 * and ActiveComponents expose the result. Components can also be added by type with arguments and
 * activated one at a time. Only ActivateComponent reports its outcome as a bool.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Dralevio.Common.Components
{
  public interface IComponentLoader
  {
    string ActiveSetId { get; }

    IComponent[] ActiveComponents { get; }

    IServiceLocator ServiceLocator { get; set; }

    IComponent[] GetActiveComponents(string as_SetId, bool ab_Recursive);

    /// <summary>
    /// The configuration can come from an XML element, a stream, a reader, a file path or an
    /// assembly resource.
    /// </summary>
    void LoadConfiguration(XmlElement ak_XmlElement);

    void LoadConfiguration(Stream ak_Stream);

    void LoadConfiguration(TextReader ak_Reader);

    void LoadConfiguration(string as_FilePath);

    void LoadConfigurationFromResource(Assembly ak_Assembly,
      string as_BaseName,
      string as_ResourceName);

    void AddSet(string as_SetId);

    void DeleteSet(string as_SetId);

    void AddToSet(string as_SetId, string[] ak_ComponentIds, string[] ak_SetIds);

    void DeleteAllFromSet(string as_SetId);

    void ExcludeFromSet(string as_SetId, string[] ak_ComponentIds, string[] ak_SetIds);

    void AddComponentToSet(string as_SetId, string as_ComponentId);

    void AddSetToSet(string as_SetId, string as_SetIdToAdd);

    void ExcludeComponentFromSet(string as_SetId, string as_ComponentId);

    void ExcludeSetFromSet(string as_SetId, string as_SetIdToRemove);

    void ActivateSet(string as_SetId);

    void AddComponent(string as_ComponentId, Type ak_Type, object ak_Arguments);

    void DeleteComponent(string as_ComponentId);

    void AddAndActivateComponent(string as_ComponentId, Type ak_Type, object ak_Arguments);

    bool ActivateComponent(string as_ComponentId);

    void DeactivateComponent(string as_ComponentId);
  }
}
