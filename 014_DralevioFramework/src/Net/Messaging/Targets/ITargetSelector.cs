/*
 * Picks the TargetInfo for a message within its context and reports whether one was found.
 */
namespace Dralevio.Framework.Net.Messaging.Targets {
  public interface ITargetSelector {
    bool TryGet(MessageContext context, Message message, out TargetInfo info);
  }
}
