/*
 * A feature set that also exposes an event read interval and a poll callback.
 */
using System;

namespace CCTalk
{
  public interface IEventPollFeatureSet : IFeatureSet
  {
    TimeSpan EventReadInterval { get; }

    void OnPollEvents();
  }
}
