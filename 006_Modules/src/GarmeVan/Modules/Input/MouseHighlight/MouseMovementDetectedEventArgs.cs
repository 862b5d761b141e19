/*
 * Defines the callback raised on mouse movement, flagging whether the movement was remote.
 */
namespace GarmeVan.Modules.Input.MouseHighlight
{
    public delegate void MouseMovementDetectedEventHandler(bool wasRemoteMovement);
}
