/*
 * Tracks lockdown reasons by the id returned when each is added, and a lockdown lasts while any
 * reason remains. The first add raises Started, removing the last raises Ended, and other changes
 * raise Changed, all under one lock, so handlers run while it is held.
 */
using System.Diagnostics.CodeAnalysis;
using JsonRPC;
using GarmeVan.Common;

namespace GarmeVan.Runtime;

public sealed class Lockdown : ILockdown
{
    [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
    private GarmeVan.Common.IdIntValue _nextId = new(0);

    private readonly List<LockdownReason> _reasons = new();
    private readonly object lockObject = new();

    [SuppressMessage("ReSharper", "ConvertToLambdaExpression")]
    public Lockdown(IMessageHandler handler)
        => handler.RegisterInstance(this);

    /// <summary>
    /// Returns a copy taken under the lock, so callers never see the list change under them.
    /// </summary>
    public LockdownReason[] Reasons
    {
        get
        {
            lock (lockObject)
                return _reasons.ToArray();
        }
    }

    public bool IsLockedDown
    {
        get
        {
            lock (lockObject)
                return _reasons.Any();
        }
    }

    public event LockdownStarted? Started;

    public event LockdownEnded? Ended;

    public event LockdownReasonChanged? Changed;

    public int AddLockdownReason(string description)
    {
        lock (lockObject)
        {
            var id = _nextId.Next;
            _reasons.Add(new LockdownReason { Id = id, Description = description });

            // A count of 1 means this add started the lockdown.
            if (_reasons.Count == 1)
                Started?.Invoke();
            else
                Changed?.Invoke();

            return id;
        }
    }

    public void RemoveLockdownReason(int id)
    {
        lock (lockObject)
        {
            // An id not in the list changes nothing and raises no event.
            if (_reasons.RemoveAll(a => a.Id == id) == 0)
                return;

            if (_reasons.Count is 0)
                Ended?.Invoke();
            else
                Changed?.Invoke();
        }
    }
}
