/*
 * Base class that resolves a TService from an IServiceLocator when Inner is first read and then
 * keeps it. While the service is missing, every read throws k_ServiceMissingException and looks it
 * up again.
 */
using System;

namespace Dralevio.Common.Components {
  public class ServiceProxyBase<TService> 
    where TService : class {

    private readonly IServiceLocator                  svLocator;
    private TService                                  inner;

    public ServiceProxyBase(IServiceLocator svLocator) {
      if (svLocator == null)
        throw new ArgumentNullException(nameof(svLocator));
      this.svLocator = svLocator;
    }

    protected TService Inner {
      get {
        if (inner == null)
          inner = svLocator.FindThrow<TService>();
        return inner;
      }
    }
  }
}
