/*
 * Security context that needs no arguments: it returns the default logger factory, and its Dispose
 * does nothing.
 */
namespace Dralevio.Framework.Net.Security
{
  using System;
  using Dralevio.Framework.Diagnostic;

  public class NeutralSecurityContext : ISecurityContext, IDisposable
  {
    public NeutralSecurityContext()
    {
    }

    // Properties
    public ILoggerFactory LogFactory =>
        LoggerFactory.Default;

    // Methods
    public void Dispose()
    {
    }
  }
}
