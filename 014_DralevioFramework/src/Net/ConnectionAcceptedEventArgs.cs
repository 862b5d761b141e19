/*
 * Event data pairing a newly accepted connection with its security context; the constructor
 * requires both and throws through Requires.NotNull when either is null.
 */
using System;
using Microsoft;
using Dralevio.Framework.Net.Security;

namespace Dralevio.Framework.Net
{
  public class ConnectionAcceptedEventArgs<TConnection> : EventArgs where TConnection : class
  {
    public ConnectionAcceptedEventArgs(TConnection connection, ISecurityContext context)
    {
      Requires.NotNull(connection, nameof(connection));
      Requires.NotNull(context, nameof(context));

      this.Connection = connection;
      this.Context = context;
    }

    public TConnection Connection { get; }

    public ISecurityContext Context { get; }
  }
}
