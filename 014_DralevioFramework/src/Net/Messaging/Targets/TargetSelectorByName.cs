/*
 * Chooses a target for a message by passing the message's Target name to the registry, so the
 * registry's exact-match and default-fallback rules decide the result.
 */
using System.Diagnostics;

using Microsoft;

namespace Dralevio.Framework.Net.Messaging.Targets
{
    public sealed class TargetSelectorByName : ITargetSelector
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ITargetRegistry mHandlers;

        public TargetSelectorByName(ITargetRegistry registry)
        {
            Requires.NotNull(registry, nameof(registry));

            mHandlers = registry;
        }

        public bool TryGet(MessageContext context, Message message, out TargetInfo info)
        {
            Requires.NotNull(message, nameof(message));

            // A null or empty message.Target fails the registry's argument check.
            return mHandlers.TryGet(message.Target, out info);
        }
    }
}
