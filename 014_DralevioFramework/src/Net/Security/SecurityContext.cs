/*
 * Security context that holds a logger factory given by the caller and lets derived classes extend
 * disposal through the virtual Dispose(bool). Close and the explicit IDisposable.Dispose both call
 * Dispose(true), then suppress finalization.
 */
namespace Dralevio.Framework.Net.Security
{
  using Microsoft;
  using Dralevio.Framework.Diagnostic;
  using System;
  using System.Diagnostics;

  public class SecurityContext : ISecurityContext, IDisposable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ILoggerFactory loggerFactory;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool disposed;

    public SecurityContext(ILoggerFactory loggerFactory)
    {
      Requires.NotNull(loggerFactory, nameof(loggerFactory));

      this.loggerFactory = loggerFactory;
    }

    // Properties
    public ILoggerFactory LogFactory =>
        loggerFactory;

    // Methods
    public void Close() =>
        ((IDisposable)this).Dispose();

    void IDisposable.Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // Only the first call with disposing true sets the flag; repeated calls and calls with
      // disposing false change nothing.
      if (disposing && !disposed)
      {
        disposed = true;
      }
    }
  }
}
