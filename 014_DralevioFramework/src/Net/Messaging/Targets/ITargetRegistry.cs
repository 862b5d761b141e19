/*
 * Registers a target with a serializer, a deserializer and a concurrency limit, and looks up its
 * TargetInfo by name.
 */
using System;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Framework.Net.Messaging.Targets {
  public interface ITargetRegistry {
    void Register(ITarget handler, Func<object, string> serializer, Func<MessageContent, object> deserializer, int maxConcurrency);

    bool TryGet(string targetName, out TargetInfo info);
  }
}
