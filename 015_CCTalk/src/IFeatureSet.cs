/*
 * A feature attached to a Device, with start and stop hooks.
 */
using CCTalk.Devices;

namespace CCTalk
{
  public interface IFeatureSet
  {
    Device Device { get; }

    void OnStart();

    void OnStop();
  }
}
