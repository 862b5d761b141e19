/*
 * Resolves a service object from the requested type.
 */
using System;

namespace Dralevio.Common.Components
{
  public interface IServiceLocator
  {
    object FindService(Type ak_Type);
  }
}
