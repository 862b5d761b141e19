/*
 * RPC contract for lockdown state: callers add a described reason and get an int id back, remove a
 * reason by that id, read the current reasons and whether lockdown is active, and subscribe to
 * start, end and reason-change events.
 */
using JsonRPC;

namespace GarmeVan.Runtime
{
    [RPC("garmeVan.lockdown")]
    public interface ILockdown
    {
        [RPC]
        int AddLockdownReason(string description);

        [RPC]
        void RemoveLockdownReason(int id);

        [RPC]
        LockdownReason[] Reasons { get; }

        [RPC]
        bool IsLockedDown { get; }

        [RPC]
        event LockdownStarted Started;

        [RPC]
        event LockdownEnded Ended;

        [RPC]
        event LockdownReasonChanged Changed;
    }

    public delegate void LockdownStarted();

    public delegate void LockdownEnded();

    public delegate void LockdownReasonChanged();

    public struct LockdownReason
    {
        public int Id;
        public string Description;
    }
}
