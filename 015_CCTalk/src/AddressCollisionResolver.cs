using System.Linq;
using CCTalk.Commands.MultiDrop;

namespace CCTalk;

/// <summary>
/// Resolves address collisions by executing Address Poll and Address Random.
/// </summary>
public static class AddressCollisionResolver
{
    /// <summary>
    /// Resolves address collisions by executing Address Poll and Address Random.
    /// </summary>
    public static void Resolve(BroadcastCommandContext context, ref AddressPoll.DetectedDevice[] devices)
    {
        if (devices.All(d => !d.AddressCollisionDetected))
        {
            return;
        }

        //	Ensure exclusive access to the serial port while resolving the collisions.
        using (context.Port.Lock())
        {
            //	At least one of the CCTalk peripheral devices responded with the same address, which means
            //	We have a collision. Due to the nature of this issue, we can't be sure how many devices
            //	There are in which we were NOT able to detect. We, therefore, resolve it by executing an
            //	Address-Random command repeatedly until we don't get any more collisions reported.
            while (true)
            {
                AddressRandom.Execute(context);
                AddressPoll.Response response = AddressPoll.Execute(context.Port);
                if (response.AddressCollisionsDetected)
                {
                    continue;
                }

                devices = response.Devices;
                return;
            }
        }
    }
}
