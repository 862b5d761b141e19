/*
 * A named, lifetime-aware gesture with an element array, the element type enum and the delegate
 * that receives a gesture when Triggered fires.
 */
namespace GarmeVan.Modules.Contracts.Gestures
{
    using JsonRPC;

    [RPC("garmeVan.gesture")]
    public interface IGesture : IRPCLifeTimeAwareInstance
    {
        [RPC(CacheType = CacheType.Immutable)]
        string Name { get; }

        [RPC]
        GestureElement[] Elements { get; }

        [RPC]
        event GestureTriggeredEventHandler Triggered;
    }

    /// <summary>
    /// The values are fixed as 0, 1 and 2, so the numbers sent over RPC stay the same even if the
    /// members are reordered.
    /// </summary>
    public enum GestureElementType
    {
        Release = 0,
        Press = 1,
        Drag = 2,
    }

    public delegate void GestureTriggeredEventHandler(IGesture gesture);
}
