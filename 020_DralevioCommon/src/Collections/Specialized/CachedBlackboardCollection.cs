/*
 * Keeps an in-memory dictionary from int id to T that mirrors the value stored under one fixed key
 * on each id's blackboard from an IMultiBlackboardManager. The constructor fills the cache at once
 * through LoadAll, which reads that key for the ids the derived class returns from GetIds. Add,
 * Set and Remove write the blackboard and then the cache under a writer lock. The read methods
 * touch only the cache, under a reader lock. Because LoadAll runs inside the base constructor, a
 * derived class's GetIds, GetMultiBlackboard and logging overrides run before the derived
 * constructor body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Dralevio.Collections.SpecializedT;

namespace Dralevio.Common.Collections.Specialized {
  public abstract class CachedBlackboardCollection<T> {
    private readonly string blackboardKey;
    private readonly TimeSpan expirationAge;

    /// <summary>
    /// The cache. Every access goes through infoLock.
    /// </summary>
    private readonly Dictionary<int, T> infos = new Dictionary<int, T>();
    private readonly ReaderWriterLock infoLock = new ReaderWriterLock();

    protected readonly IMultiBlackboardManager blackboardManager;

    /// <summary>
    /// expirationAge is passed unchanged to every blackboard Set made by Add and Set.
    /// </summary>
    public CachedBlackboardCollection(IMultiBlackboardManager blackboardManager, string blackboardKey, TimeSpan expirationAge) {
      if (blackboardManager == null)
        throw new ArgumentNullException(nameof(blackboardManager));
      if (string.IsNullOrEmpty(blackboardKey))
        throw new ArgumentNullException(nameof(blackboardKey));

      this.blackboardManager = blackboardManager;
      this.blackboardKey = blackboardKey;
      this.expirationAge = expirationAge;

      LoadAll();
    }

    /// <summary>
    /// Both logging hooks do nothing unless overridden. They only receive the failures that LoadAll
    /// swallows.
    /// </summary>
    protected virtual void LogDebug(string message, Exception ex) {

    }
    protected virtual void LogWarnung(string message, Exception ex) {

    }

    protected abstract IEnumerable<int> GetIds();
    protected abstract IMultiBlackboard GetMultiBlackboard();

    /// <summary>
    /// Clears the cache and refills it. A single entry that fails, for example because its value
    /// cannot be cast to T, is logged through LogDebug and skipped. A failure of the whole read is
    /// logged through LogWarnung and leaves whatever was loaded up to that point.
    /// </summary>
    private void LoadAll() {
      using (new r_WriterLock(infoLock)) {
        infos.Clear();
        using (var multiBb = new k_MultiBlackboardAdapt(blackboardManager.GetMulti(blackboardKey), GetIds())) {
          try {
            foreach (var pair in multiBb.GetMultiple(blackboardKey)) {
              try {
                infos.Add(pair.Key, (T)pair.Value.Value.Value);
              } catch (Exception ex) {
                LogDebug("Failed to read information: " + ex.Message, ex);
              }
            }
          } catch (Exception ex) {
            LogWarnung("Failed to read information: " + ex.Message, ex);
          }
        }
      }
    }

    /// <summary>
    /// Throws for a null info or for an id that is already cached. The blackboard is written before
    /// the cache, so if blackboard.Set throws, the cache stays unchanged.
    /// </summary>
    public void Add(int id, T info) {
      if (info == null)
        throw new ArgumentNullException(nameof(info));
      using (var blackboard = blackboardManager.Get(id)) {
        using (new r_WriterLock(infoLock)) {
          if (this.infos.ContainsKey(id))
            throw new ArgumentException("Adding duplicate");
          blackboard.Set(blackboardKey, info, expirationAge);
          this.infos.Add(id, info);
        }
      }
    }

    public int GetAllCount() {
      using (var readerLock = new r_ReaderLock(infoLock)) {
        return infos.Count;
      }
    }

    /// <summary>
    /// GetAllKeys and GetAll return arrays copied while the lock is held, so callers can enumerate
    /// them without holding the lock.
    /// </summary>
    public int[] GetAllKeys() {
      using (var readerLock = new r_ReaderLock(infoLock)) {
        return infos.Keys.ToArray();
      }
    }

    public KeyValuePair<int, T>[] GetAll() {
      using (var readerLock = new r_ReaderLock(infoLock)) {
        return infos.ToArray();
      }
    }

    public bool TryGet(int id, out T info) {
      using (var readerLock = new r_ReaderLock(infoLock)) {
        return infos.TryGetValue(id, out info);
      }
    }

    public bool Contains(int id) {
      using (var readerLock = new r_ReaderLock(infoLock)) {
        return infos.ContainsKey(id);
      }
    }

    /// <summary>
    /// The key is removed from every listed id's blackboard, even ids that are not cached, but only
    /// ids actually found in the cache are counted. Duplicate ids count once. Here the blackboard
    /// is opened inside the writer lock, unlike in Add and Set.
    /// </summary>
    public int Remove(params int[] ids) {
      if (ids == null)
        throw new ArgumentNullException("id");
      var numRemoved = 0;
      using (var writerLock = new r_WriterLock(infoLock)) {
        foreach (var id in ids) {
          using (var blackboard = blackboardManager.Get(id)) {
            blackboard.Remove(blackboardKey);
            if (infos.Remove(id)) {
              ++numRemoved;
            }
          }
        }
      }
      return numRemoved;
    }

    /// <summary>
    /// Inserts or overwrites without a duplicate check, writing the blackboard first and then the
    /// cache.
    /// </summary>
    public void Set(int id, T info) {
      if (info == null)
        throw new ArgumentNullException("ak_Info");
      using (var blackboard = blackboardManager.Get(id)) {
        using (new r_WriterLock(infoLock)) {
          blackboard.Set(blackboardKey, info, expirationAge);
          this.infos[id] = info;
        }
      }
    }
  }
}
