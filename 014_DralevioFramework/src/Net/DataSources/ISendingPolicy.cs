/*
 * Maps a send success, a send failure, a server error for a target, or a source processing failure
 * to a returned TimeSpan.
 */
using System;
using System.Net.Sockets;
using Dralevio.Framework.Net.Messaging;

namespace Dralevio.Framework.Net.DataSources {
  public interface ISendingPolicy {
    TimeSpan SendingSucceed();
    
    TimeSpan SendingFailed(Exception ex);

    TimeSpan OnServerError(ServerException ex, string target);

    TimeSpan DataSourceProcessingFailed(Exception ex);
  }
}
