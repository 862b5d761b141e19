/*
 * A processor tied to one hub client type that exposes the security context it runs under. Besides
 * closing asynchronously, it offers a shutdown preparation call alongside an IsShuttingDown flag,
 * and it raises FailedAsync with itself.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Hubs;
using Dralevio.Framework.Net.Security;
using Dralevio.Framework.Processing;

namespace Dralevio.Framework.Net.Hubs {
  public interface IHubClientProcessor<TClient> : IProcessor where TClient : IHubClient {
    ISecurityContext ExecutionContext { get; }

    void PrepareToShutDown();

    bool IsShuttingDown { get; }

    event Func<IHubClientProcessor<TClient>, Task> FailedAsync;

    Task CloseAsync();
  }
}
