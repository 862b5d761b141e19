/*
 * Extension methods on IServiceLocator. They give typed lookup at three strictness levels: TryFind
 * returns a bool, Find may return null, and FindThrow throws k_ServiceMissingException. They also
 * give FindThrow shortcuts for commonly used services, configuration access through the registered
 * IConfigurationManager, and registration or unregistration through the IGlobalServiceTable found
 * via the same locator.
 */
using System;
using System.Xml.Serialization;

using Dralevio.Common.Text;
using Dralevio.Configuration;
using Dralevio.Configuration.Manager;

namespace Dralevio.Common.Components {
  public static class IServiceLocatorExt {

    /// <summary>
    /// Uses as, so an object of the wrong type yields false instead of an exception.
    /// </summary>
    public static bool TryFind<TService>(this IServiceLocator ak_SvLocator, out TService ak_Service) 
      where TService : class {
      ak_Service = ak_SvLocator.FindService(typeof(TService)) as TService;
      return ak_Service != null;
    }

    public static TService FindThrow<TService>(this IServiceLocator ak_SvLocator) 
      where TService : class {
      var lk_Type = typeof(TService);
      // A direct cast, so an object of the wrong type throws InvalidCastException instead of
      // k_ServiceMissingException. Only null counts as missing.
      var lk_Service = (TService)ak_SvLocator.FindService(lk_Type);
      if (lk_Service == null)
        throw new k_ServiceMissingException(lk_Type);
      return lk_Service;
    }

    public static TService Find<TService>(this IServiceLocator ak_SvLocator)
      where TService : class {
      // Returns null when nothing is registered, and throws InvalidCastException on a type
      // mismatch.
      return (TService)ak_SvLocator.FindService(typeof(TService));
    }

    /// <summary>
    /// The Get shortcuts all throw k_ServiceMissingException when their service is not registered.
    /// </summary>
    public static IGlobalServiceTable GetGlobalServiceTable(this IServiceLocator ak_SvLocator) {
      return ak_SvLocator.FindThrow<IGlobalServiceTable>();
    }

    public static IEnvironmentDescription GetEnvironmentDescription(this IServiceLocator ak_SvLocator) {
      return ak_SvLocator.FindThrow<IEnvironmentDescription>();
    }

    public static IStringMacroMap GetStringMacroMap(this IServiceLocator ak_SvLocator) {
      return ak_SvLocator.FindThrow<IStringMacroMap>();
    }

    public static IEventBroker GetEventBroker(this IServiceLocator ak_SvLocator) {
      return ak_SvLocator.FindThrow<IEventBroker>();
    }

    public static IConfigurationManager GetConfigurationManager(this IServiceLocator ak_SvLocator) {
      return ak_SvLocator.FindThrow<IConfigurationManager>();
    }

    /// <summary>
    /// Throws k_ConfigurationNotFoundException where TryGetConfiguration would return null. Both
    /// throw k_ServiceMissingException if no configuration manager is registered.
    /// </summary>
    public static IConfiguration GetConfiguration(this IServiceLocator ak_SvLocator, string as_ConfigurationName) {
      var lk_Configuration = ak_SvLocator.GetConfigurationManager().GetConfiguration(as_ConfigurationName);
      if (lk_Configuration == null)
        throw k_ConfigurationNotFoundException.Create(as_ConfigurationName);
      return lk_Configuration;
    }

    public static IConfiguration TryGetConfiguration(this IServiceLocator ak_SvLocator, string as_ConfigurationName) {
      return ak_SvLocator.GetConfigurationManager().GetConfiguration(as_ConfigurationName);
    }

    /// <summary>
    /// The manager's GetElement or TryGetElement decides what happens when the element is missing.
    /// </summary>
    public static TElement GetConfigurationElement<TElement>(this IServiceLocator ak_SvLocator, string as_ConfigurationName, string as_ElementPath) 
      where TElement : class {
      return ak_SvLocator.GetConfigurationManager().GetElement<TElement>(as_ConfigurationName, as_ElementPath);
    }

    public static TElement TryGetConfigurationElement<TElement>(this IServiceLocator ak_SvLocator, string as_ConfigurationName, string as_ElementPath) 
      where TElement : class {
      return ak_SvLocator.GetConfigurationManager().TryGetElement<TElement>(as_ConfigurationName, as_ElementPath);
    }

    /// <summary>
    /// Throws if no service table is found. Errors from RegisterService, such as a duplicate type,
    /// reach the caller.
    /// </summary>
    public static void Register(this IServiceLocator ak_SvLocator, object ak_Service, Type ak_ServiceType) {
      ((IGlobalServiceTable)ak_SvLocator.FindThrow<IGlobalServiceTable>()).RegisterService(ak_Service, ak_ServiceType);
    }

    /// <summary>
    /// The registration key is the compile-time TService, not the runtime type of the object.
    /// </summary>
    public static void Register<TService>(this IServiceLocator ak_SvLocator, TService ak_Service)
      where TService : class {
      ak_SvLocator.Register(ak_Service, typeof(TService));
    }

    /// <summary>
    /// Returns false when no table is found or when RegisterService throws for any reason. The
    /// exception is discarded.
    /// </summary>
    public static bool TryRegister(this IServiceLocator ak_SvLocator, object ak_Service, Type ak_ServiceType) {
      IGlobalServiceTable lk_SvTable;
      if (ak_SvLocator.TryFind(out lk_SvTable)) {
        try {
          lk_SvTable.RegisterService(ak_Service, ak_ServiceType);
          return true;
        } catch { }
      }
      return false;
    }

    public static bool TryRegister<TService>(this IServiceLocator ak_SvLocator, TService ak_Service)
      where TService : class {
      return ak_SvLocator.TryRegister(ak_Service, typeof(TService));
    }

    /// <summary>
    /// Returns false when no table is found, when the table reports nothing was removed, or when it
    /// throws.
    /// </summary>
    public static bool TryUnregister(this IServiceLocator ak_SvLocator, object ak_Service, Type ak_ServiceType) {
      IGlobalServiceTable lk_SvTable;
      if (ak_SvLocator.TryFind(out lk_SvTable)) {
        try {
          return lk_SvTable.UnregisterService(ak_Service, ak_ServiceType);
        } catch { }
      }
      return false;
    }

    public static bool TryUnregister<TService>(this IServiceLocator ak_SvLocator, TService ak_Service)
      where TService : class {
      return ak_SvLocator.TryUnregister(ak_Service, typeof(TService));
    }


  }  // class IServiceLocatorExt
}
