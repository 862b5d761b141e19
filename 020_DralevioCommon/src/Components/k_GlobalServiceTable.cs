/*
 * Maps each service type to one service object, with every access inside a lock on the dictionary.
 * It serves both as the registry and as a locator. IGlobalServiceTableExt adds generic wrappers
 * keyed by the compile-time type.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Common.Components {
  /******************************************************************************/
  public class k_GlobalServiceTable : IGlobalServiceTable, IServiceLocator {
    /// <summary>
    /// Holds at most one service per type. It is also the lock object.
    /// </summary>
    private readonly IDictionary<Type, Object> mk_Dictionary;

    public k_GlobalServiceTable() {
      this.mk_Dictionary = new Dictionary<Type, object>();
    }

    public k_GlobalServiceTable(int ai_Capacity) {
      this.mk_Dictionary = new Dictionary<Type, object>(ai_Capacity);
    }

    /// <summary>
    /// A duplicate type returns false instead of throwing. The check and the add happen under one
    /// lock, so two concurrent registrations of a type cannot both succeed.
    /// </summary>
    public bool TryRegisterService(Object ak_Service, Type ak_InterfaceType) {
      if (ak_Service == null)         throw new ArgumentNullException("ak_Service");
      if (ak_InterfaceType == null)   throw new ArgumentNullException("ak_InterfaceType");

      lock (this.mk_Dictionary) {
        if (this.mk_Dictionary.ContainsKey(ak_InterfaceType))
          return false;
        else
          this.mk_Dictionary.Add(ak_InterfaceType, ak_Service);
      }
      return true;
    }  // TryRegisterService

    /// <summary>
    /// A type that is already registered throws ArgumentException from Dictionary.Add.
    /// </summary>
    public void RegisterService(Object ak_Service, Type ak_InterfaceType) {
      if (ak_Service == null)         throw new ArgumentNullException("ak_Service");
      if (ak_InterfaceType == null)   throw new ArgumentNullException("ak_InterfaceType");

      lock (mk_Dictionary)
        mk_Dictionary.Add(ak_InterfaceType, ak_Service);
    }  // RegisterService

    public bool UnregisterService(Object ak_Service, Type ak_InterfaceType) {
      if (ak_Service == null)         throw new ArgumentNullException("ak_Service");
      if (ak_InterfaceType == null)   throw new ArgumentNullException("ak_InterfaceType");

      // Removal by key-value pair goes through ICollection.Remove, so it succeeds only when the
      // stored object equals ak_Service. A different object under the same type is left in place
      // and false is returned.
      lock (this.mk_Dictionary)
        return this.mk_Dictionary.Remove(new KeyValuePair<Type, object>(ak_InterfaceType, ak_Service));
    }  // UnregisterService

    public Object FindService(Type ak_InterfaceType) {
      // An unregistered type leaves lk_Service null, which is what callers treat as missing.
      object lk_Service;
      lock (this.mk_Dictionary)
        this.mk_Dictionary.TryGetValue(ak_InterfaceType, out lk_Service);
      return lk_Service;
    }  // FindService

  }  // class k_GlobalServiceTable

  /******************************************************************************/
  public static class IGlobalServiceTableExt {
    public static void Register<TService>(this IGlobalServiceTable ak_SvTable, TService ak_Service)
      where TService : class {
      ak_SvTable.RegisterService(ak_Service, typeof(TService));
    }

    /// <summary>
    /// Catches every exception, including those for null arguments and duplicates, and reports it
    /// as false.
    /// </summary>
    public static bool TryRegister<TService>(this IGlobalServiceTable ak_SvTable, TService ak_Service) 
      where TService : class {
      try {
        ak_SvTable.RegisterService(ak_Service, typeof(TService));
        return true;
      } catch {
        return false;
      }
    }

    public static bool Unregister<TService>(this IGlobalServiceTable ak_SvTable, TService ak_Service)
      where TService : class {
      return ak_SvTable.UnregisterService(ak_Service, typeof(TService));
    }
  }
}
