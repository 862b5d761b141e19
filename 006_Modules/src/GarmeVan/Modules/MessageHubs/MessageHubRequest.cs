/*
 * Represents a pending reply to a hub request, each named with a number from one shared static
 * counter. Reply completes the task and removes the request, while AwaitReplyAsync waits for that
 * task with a timeout and removes the request itself if the wait fails. The lock keeps reply and
 * failure cleanup from both removing it.
 */
namespace GarmeVan.Modules.MessageHubs
{
  using System;
  using System.Threading;
  using System.Threading.Tasks;

  using Newtonsoft.Json.Linq;

  using GarmeVan.Common;
  using GarmeVan.Modules.Contracts.MessageHubs;
  using GarmeVan.Modules.Resources;

  public class MessageHubRequest : Resource, IMessageHubRequest
  {
    private static readonly IdIntValue RequestIdGenerator = new IdIntValue(0);
    private readonly TaskCompletionSource<JToken> taskCompletionSource = new TaskCompletionSource<JToken>();
    private readonly object syncDestroy = new object();

    public MessageHubRequest() : base($"Message hub request #{RequestIdGenerator.Next}")
    {
    }

    public void Reply(JToken response)
    {
      lock (this.syncDestroy)
      {
        // Replies after removal are ignored, for example a second reply or one that comes after a
        // timeout.
        if (this.IsDestroyed)
          return;

        this.taskCompletionSource.TrySetResult(response);
        this.Remove();
      }
    }

    internal async Task<JToken> AwaitReplyAsync(long timeoutInMilliseconds)
    {
      try
      {
        var timeout = Timeout.InfiniteTimeSpan;
        // A timeout larger than TimeSpan can hold falls back to waiting without limit instead of
        // overflowing.
        if (TimeSpan.MaxValue.TotalMilliseconds >= timeoutInMilliseconds)
        {
          timeout = TimeSpan.FromMilliseconds(timeoutInMilliseconds);
        }

        return await this.taskCompletionSource.Task.TimeoutAfter(timeout).ConfigureAwait(false);
      }
      catch
      {
        lock (this.syncDestroy)
        {
          if (!this.IsDestroyed)
            this.Remove();
        }

        throw;
      }
    }
  }
}
