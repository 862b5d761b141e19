/*
 * Application object that acts as a service locator. The constructor builds an event broker, then
 * a component loader that receives the broker and this application, and then an empty global
 * service table. FindService checks the global table first, then the table itself and the
 * environment description, and then each active component in the loader's order. It returns the
 * first non-null match, or null if nothing matches.
 */
using System;

namespace Dralevio.Common.Components
{
  //=========================================================================
  /// <summary>
  /// Represents a client application.
  /// Component loader, event broker and the like components are created in its internal structures.
  /// Application, as a service locator, searches global services and then its components.
  /// </summary>
  public class k_Application:
    IServiceLocator
  {
    protected IComponentLoader mk_ComponentLoader;
    protected IGlobalServiceTable mk_GlobalServiceTable;
    protected IEnvironmentDescription mk_EnvironmentDescription;
    protected IEventBroker mk_EventBroker;

    public k_Application(IEnvironmentDescription environmentDescription)
    {
      if (environmentDescription == null)
      {
        throw new ArgumentNullException("environmentDescription");
      }
      mk_EnvironmentDescription = environmentDescription;
      mk_EventBroker = new k_EventBroker();
      // The broker must be created before this line because the loader receives it; the loader
      // also receives this application as its service locator.
      mk_ComponentLoader = new k_ComponentLoader(mk_EventBroker, this);
      mk_GlobalServiceTable = new k_GlobalServiceTable();
    }
    public virtual Object FindService(Type ak_Type)
    {
      // A service registered in the global table under IGlobalServiceTable or
      // IEnvironmentDescription takes precedence over the built-in instances returned below.
      Object lk_Result = mk_GlobalServiceTable.FindService(ak_Type);
      if (lk_Result != null)
      {
        return lk_Result;
      }
      if (ak_Type == typeof(IGlobalServiceTable))
      {
        return mk_GlobalServiceTable;
      }
      if (ak_Type == typeof(IEnvironmentDescription))
      {
        return mk_EnvironmentDescription;
      }
      // Components are queried in the order ActiveComponents yields them, so when two components
      // provide the same type the earlier one wins.
      foreach (IComponent lk_Component in mk_ComponentLoader.ActiveComponents)
      {
        lk_Result = lk_Component.FindService(ak_Type);
        if (lk_Result != null)
        {
          return lk_Result;
        }
      }
      return null;
    }

  }
  //=========================================================================
}
