/*
 * Provides a named, removable channel that delivers messages synchronously to subscribers of its
 * Received event. Send passes a message with no request object, while Request attaches a new
 * MessageHubRequest, adds it to the hub's resources to remove, and returns a task that ends when a
 * subscriber replies or the timeout passes. Removing the hub marks it destroyed, raises Closed and
 * drops it from its owning MessageHubs. From then on, Send and Request throw.
 */
namespace GarmeVan.Modules.MessageHubs
{
  using System;
  using System.Threading.Tasks;

  using Newtonsoft.Json.Linq;

  using GarmeVan.Modules.Contracts.MessageHubs;
  using GarmeVan.Modules.Resources;

  public class MessageHub : Resource, IMessageHub
  {
    private readonly object syncDestroy = new object();
    private readonly MessageHubs messageHubs;
    private bool destroyed;
    private readonly string name;

    public MessageHub(MessageHubs messageHubs, string name) : base("Message Hub " + name)
    {
      this.name = name;
      this.messageHubs = messageHubs;
    }

    public string Name
    {
      get
      {
        return this.name;
      }
    }

    public event MessageRecevedEventHandler Received;
    public event ClosedEventHandler Closed;

    protected override Task OnRemoveResource()
    {
      lock (this.syncDestroy)
      {
        // Only the first removal raises Closed and unregisters the hub; later calls finish at
        // once.
        if (this.destroyed)
          return Task.CompletedTask;
        this.destroyed = true;

        var closed = this.Closed;
        closed?.Invoke(this);

        this.messageHubs.RemoveHub(this);
      }

      return base.OnRemoveResource();
    }

    public void Send(JToken message)
    {
      lock (this.syncDestroy)
      {
        if (this.destroyed)
          throw new InvalidOperationException("Can't send messages to message hub " + this.Name + " because it has been closed already.");

        var receiver = this.Received;
        // Handlers run on the caller's thread while the lock is held, so removal cannot happen in
        // the middle of a delivery.
        receiver?.Invoke(this, message, null);
      }
    }

    public Task<JToken> Request(JToken message, long timeoutInMilliseconds)
    {
      MessageHubRequest request;
      lock (this.syncDestroy)
      {
        if (this.destroyed)
          throw new InvalidOperationException("Can't send messages to message hub " + this.Name + " because it has been closed already.");

        // Will receive request
        if (this.Received == null)
          throw new InvalidOperationException("Can't request if nobody has subscribed to the " + nameof(this.Received) + " event.");

        request = new MessageHubRequest();
        this.AddResourceToRemove(request);

        var receiver = this.Received;
        receiver?.Invoke(this, message, request);
      }

      // The wait happens after the lock is released, so the hub is not blocked while the reply is
      // pending.
      return request.AwaitReplyAsync(timeoutInMilliseconds);
    }
  }
}
