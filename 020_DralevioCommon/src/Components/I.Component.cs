/*
 * A disposable service locator that receives an outer locator and arguments through Initialize.
 */
using System;

namespace Dralevio.Common.Components
{
  public interface IComponent : IServiceLocator, IDisposable
  {
    void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments);
  }
}
