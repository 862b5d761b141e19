/*
 * Lets a creator check that it handles a Device before building its feature sets.
 */
using CCTalk.Devices;

namespace CCTalk
{
  public interface IDeviceFeatureSetsCreator
  {
    bool CanCreateFeatureSets(Device device);

    void CreateFeatureSets(Device device);
  }
}
