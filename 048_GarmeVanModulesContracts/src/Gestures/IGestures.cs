/*
 * Gesture registry keyed by name: RegisterGesture returns a gesture, and FindGesture and
 * UnregisterGesture later address it by that same name.
 */
namespace GarmeVan.Modules.Contracts.Gestures
{
    using JsonRPC;

    [RPC("garmeVan.gestures")]
    public interface IGestures
    {
        [RPC]
        IGesture RegisterGesture(string name, GestureElement[] elements);

        [RPC]
        void UnregisterGesture(string name);

        [RPC]
        IGesture FindGesture(string name);

        [RPC]
        IGesture[] All { get; }
    }
}
