/*
 * Generic base for components that keep a local list of type/service pairs and mirror it into a
 * host service locator. Before Initialize, registrations are only stored locally. Initialize saves
 * the locator, resolves the settings and pushes every stored pair to the locator; later
 * registrations go to both. UnregisterServices and Dispose withdraw the pairs from the locator,
 * drop the locator, optionally dispose each distinct service object once, and then dispose and
 * clear the settings. FindService answers only from the local list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Dralevio.Common.Configuration;

namespace Dralevio.Common.Components
{
  //=========================================================================
  public class k_Component<TSettings>:
    IComponent, IServiceLocator, IDisposable
      where TSettings: class
  {
    /// <summary>
    /// Compares pairs by reference identity of the service object alone, so one object registered
    /// under several types counts once when disposing.
    /// </summary>
    class k_PairValueComparer: IEqualityComparer<KeyValuePair<Type, object>>
    {
      public bool Equals(KeyValuePair<Type, object> x, KeyValuePair<Type, object> y)
      {
        return x.Value == y.Value;
      }

      public int GetHashCode(KeyValuePair<Type, object> pair)
      {
        return pair.Value == null ? 0 : pair.Value.GetHashCode();
      }
    }

    protected IServiceLocator mk_SvLocator;
    protected TSettings mk_Settings;
    protected List< KeyValuePair<Type, Object> > mk_Services = new List<KeyValuePair<Type,object>>();

    protected k_Component()
    {
    }
    
    private void Add(object service, Type serviceType)
    {   
      if (serviceType == null)
      {
        throw new ArgumentNullException("serviceType");
      }
      if (service == null)
      {
        // A null service is still recorded, only with a trace warning.
        Trace.TraceWarning("Trying to register null value for type " + serviceType.Name);
      }
      mk_Services.Add(new KeyValuePair<Type,object>(serviceType, service));
    }
    
    private bool TryRegister(object service, Type serviceType)
    {
      Add(service, serviceType);
      // The local list is updated even when no locator is set yet, so false may only mean that
      // registration with the locator waits for Initialize.
      return mk_SvLocator != null &&
        mk_SvLocator.TryRegister(service, serviceType);
    }

    protected bool TryRegister<TService> (TService service)
    {
      return TryRegister(service, typeof(TService));
    }
    
    // For internal use only
    private bool Remove(object service, Type serviceType)
    {
      // Matches both the type and the same object reference; only the first matching pair is
      // removed.
      int index = mk_Services.FindIndex(it => it.Key == serviceType && it.Value == service);
      if (index == -1)
      {
        return false;
      }
      mk_Services.RemoveAt(index);
      return true;
    }
    
    private bool TryUnregister(object service, Type serviceType)
    {
      // The local removal result is ignored; the return value reflects only the locator.
      Remove(service, serviceType);
      return mk_SvLocator != null &&
        mk_SvLocator.TryUnregister(service, serviceType);
    }
    
    private bool TryUnregister<TService>(TService service)
    {
      return TryUnregister(service, typeof(TService));
    }

    protected void UnregisterServices(bool dispose)
    {
      if (mk_Services.Count == 0)
      {
        return;
      }
      if (mk_SvLocator != null)
      {
        foreach(KeyValuePair<Type, object> pair in mk_Services)
        {
          mk_SvLocator.TryUnregister(pair.Value, pair.Key);
        }
      }
      // With the locator cleared, later TryRegister calls stay local until Initialize runs again.
      mk_SvLocator = null;
      if (dispose)
      {
        // Example: one object registered as IFoo and as IBar gives two pairs but only one Dispose
        // call.
        foreach (KeyValuePair<Type, object> pair in mk_Services.Distinct(new k_PairValueComparer()))
        {
          IDisposable pairValue = pair.Value as IDisposable;
          if (pairValue != null)
          {
            pairValue.Dispose();
          }
        }
      }
      mk_Services.Clear();
    }
    
    public virtual void Initialize(IServiceLocator svLocator, object settings) 
    {
      if (svLocator == null)
      {
        throw new ArgumentNullException("svLocator");
      }
      mk_SvLocator = svLocator;
      SetSettings(settings);
      
      // Pairs added before Initialize, for example in a derived constructor, reach the locator
      // here; calling Initialize twice registers them again.
      foreach(KeyValuePair<Type, object> pair in mk_Services)
      {
        mk_SvLocator.TryRegister(pair.Value, pair.Key);
      }
    }

    private void SetSettings(object settings)
    {
      // Settings already of type TSettings are used directly, and null leaves mk_Settings null;
      // otherwise a configuration reference or link is resolved through the locator, so
      // mk_SvLocator must be assigned before this call.
      mk_Settings = settings as TSettings;
      if (mk_Settings != null || settings == null)
      {
        return;
      }
      var configRef = settings as k_ConfigurationReference<TSettings>;
      if (configRef != null)
      {
        mk_Settings = configRef.GetArguments(mk_SvLocator);
        return;
      }
      var configLink = settings as k_ConfigurationLinkArguments;
      if (configLink != null)
      {
        mk_Settings = mk_SvLocator.GetConfigurationElement<TSettings>(configLink.Name, configLink.Path);
        return;
      }
      // Any other settings object is rejected.
      throw new ArgumentException("Component settings is of wrong type", "ak_Settings");
    }
    
    protected void Dispose(bool disposeServices)
    {
      UnregisterServices(disposeServices);
      // Settings that implement IDisposable are disposed after the services; the field is then
      // cleared, so a second Dispose finds nothing left to release.
      IDisposable disposableSettings = mk_Settings as IDisposable;
      if (disposableSettings != null)
      {
        disposableSettings.Dispose();
      }
      mk_Settings = null;
    }

    public virtual void Dispose()
    {
      Dispose(true);
    } //End of 'Dispose' method

    public virtual object FindService(Type serviceType)
    {
      // Linear search on exact Type equality, so a service registered under an interface is not
      // found by its concrete type; the first pair in registration order wins.
      foreach(KeyValuePair<Type, object> pair in mk_Services)
      {
        if (serviceType == pair.Key)  
        {    
          return pair.Value;
        }
      }
      return null;
    }
  }
  //=========================================================================
}
