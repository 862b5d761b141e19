namespace Dralevio.Framework.Net.Security
{
  using Dralevio.Framework.Diagnostic;
  using System.Diagnostics;

  /// <summary>Defines <see cref="SecurityContext" /> object.</summary>
  /// <typeparam name="T">Specifies type of connection custom data.</typeparam>
  public class SecurityContext<T> : SecurityContext
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T connectionData;

    public SecurityContext(
        ILoggerFactory loggerFactory,
        T connectionData)
        : base(loggerFactory)
    {
      this.connectionData = connectionData;
    }

    // Properties

    /// <summary>Gets connection custom data.</summary>
    public T ConnectionData =>
        connectionData;

    // Methods
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        ConnectionData.SafeDispose();
      }

      base.Dispose(disposing);
    }
  }
}
