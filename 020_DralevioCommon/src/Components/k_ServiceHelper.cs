/*
 * Wraps an IServiceLocator with typed lookup and with properties for the environment description,
 * string macro map and event broker. Each property looks its service up on first read and keeps
 * it. While the service is missing, it returns null and tries again on the next read.
 */
using Dralevio.Common.Text;

namespace Dralevio.Common.Components {
  /******************************************************************************/
  public class k_ServiceHelper {
    protected readonly IServiceLocator                  mk_ServiceLocator;
    IEnvironmentDescription                             mk_EnvironmentDescription;
    IStringMacroMap                                     mk_StringMacroMap;
    IEventBroker                                        mk_EventBroker;

    public k_ServiceHelper(IServiceLocator ak_ServiceLocator) {
      this.mk_ServiceLocator = ak_ServiceLocator;
    }

    /// <summary>
    /// TryFind uses as and returns false on a wrong type. FindThrow casts, so a wrong type throws
    /// InvalidCastException, and only null throws k_ServiceMissingException.
    /// </summary>
    public bool TryFind<TService>(out TService ak_Service) 
      where TService : class {
      ak_Service = mk_ServiceLocator.FindService(typeof(TService)) as TService;
      return ak_Service != null;
    }

    public TService FindThrow<TService>()
      where TService : class {
      var lk_Type = typeof(TService);
      var lk_Service = (TService)mk_ServiceLocator.FindService(lk_Type);
      if (lk_Service == null)
        throw new k_ServiceMissingException(lk_Type);
      return lk_Service;
    }

    public IServiceLocator ServiceLocator { 
      get {
        return this.mk_ServiceLocator;
      }
    }  // ServiceLocator
    
    public IEnvironmentDescription EnvironmentDescription {
      get {
        // The lookup runs only while the field is null. A failed TryFind writes null back into the
        // field, so the next read retries.
        if (mk_EnvironmentDescription == null && TryFind(out mk_EnvironmentDescription) == false)
          return null;
        return mk_EnvironmentDescription;
      }
    }

    public IStringMacroMap StringMacroMap {
      get {
        if (mk_StringMacroMap == null && TryFind(out mk_StringMacroMap) == false)
          return null;
        return mk_StringMacroMap;
      }
    }
    
    public IEventBroker EventBroker {
      get {
        if (mk_EventBroker == null && TryFind(out mk_EventBroker) == false)
          return null;
        return mk_EventBroker;
      }
    }

  }  // class k_ServiceHelper
}
