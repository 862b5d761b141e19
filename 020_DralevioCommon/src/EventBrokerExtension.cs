/*
 * Shorter AddHandler overloads for IEventBroker: one keeps the handler synchronous, the other uses
 * Medium priority. Both forward to the four-argument AddHandler, which decides ordering and
 * threading.
 */
using System;
using System.Runtime.CompilerServices;
using Dralevio.Collections;
using Dralevio.Common;

namespace Dralevio.Common
{
  public static class EventBrokerExtension
  {
    public static void AddHandler(this IEventBroker eventBroker, string eventName, EventHandler handler, e_EventHandlerPriority priority)
      => eventBroker.AddHandler(eventName, handler, priority, false);

    public static void AddHandler(this IEventBroker eventBroker, string eventName, EventHandler handler, bool isAsynchronous)
      => eventBroker.AddHandler(eventName, handler, e_EventHandlerPriority.Medium, isAsynchronous);
  }
}
