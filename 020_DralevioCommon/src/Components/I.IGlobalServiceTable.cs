/*
 * A service locator whose services are registered and unregistered at runtime, keyed by interface
 * type.
 */
using System;

namespace Dralevio.Common.Components
{
  public interface IGlobalServiceTable : IServiceLocator
  {
    bool TryRegisterService(object ak_Service, Type ak_InterfaceType);

    void RegisterService(object ak_Service, Type ak_InterfaceType);

    bool UnregisterService(object ak_Service, Type ak_InterfaceType);
  }
}
