namespace Dralevio.Common.Components {

  public class ServiceSource<TService> : IServiceSource<TService>
    where TService : class {

    public readonly IServiceLocator         Locator;
    private TService                        service;

    public ServiceSource(IServiceLocator locator) {
      Locator = locator;
    }

    public TService Service {
      get { 
        // The local copy makes the getter return the value it read or found, even if the field
        // changes meanwhile. A null result is not kept, so a missing service is looked up again on
        // each read.
        var _service = service;
        if (_service == null)
          service = _service = Locator.Find<TService>();
        return _service;
      }
    }
  }  // class ServiceSource<TService>
}
