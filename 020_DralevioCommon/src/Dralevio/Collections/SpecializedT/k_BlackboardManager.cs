/*
 * The blackboard of this process: boards by id (0 for IBlackboardManager), each a map of full keys
 * to r_Expirable values with a change version per key. Every change takes the board's next
 * version (the first is 0; -1 means unchanged); removals stay as deletion changes, given out as a
 * null value that never expires, until RemoveDeletionChanges drops them. Views see the keys under
 * their prefix, relative to it; search patterns use * and ?. Change handlers are called after
 * each change of a key under their prefix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Dralevio.Common;

namespace Dralevio.Collections.SpecializedT
{
  public class k_BlackboardManager : IBlackboardManager, IMultiBlackboardManager
  {
    private class k_Board
    {
      internal readonly Dictionary<string, r_Expirable> Items = new Dictionary<string, r_Expirable>();
      internal readonly Dictionary<string, long> Versions = new Dictionary<string, long>();
      internal readonly HashSet<string> Deleted = new HashSet<string>();
      internal readonly Dictionary<string, long> AppliedVersions = new Dictionary<string, long>();
      internal long Version = -1;
    }

    private class k_Handler
    {
      internal string Prefix;
      internal e_BlackboardChangeType Types;
      internal BlackboardChangeHandler Handler;
    }

    private readonly object mk_Sync = new object();
    private readonly Dictionary<int, k_Board> mk_Boards = new Dictionary<int, k_Board>();
    private readonly List<k_Handler> mk_Handlers = new List<k_Handler>();

    private k_Board Board(int ai_Id)
    {
      if (!mk_Boards.TryGetValue(ai_Id, out var lk_Board))
        mk_Boards.Add(ai_Id, lk_Board = new k_Board());
      return lk_Board;
    }

    internal static Regex MakePattern(string as_Pattern)
    {
      return new Regex("^" + Regex.Escape(as_Pattern ?? "*").Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.Singleline);
    }

    #region Board access (under lock)

    internal List<KeyValuePair<string, r_Expirable>> Items(int ai_Id, string as_Prefix)
    {
      lock (mk_Sync)
        return Board(ai_Id).Items.Where(p => p.Key.StartsWith(as_Prefix, StringComparison.Ordinal))
          .Select(p => new KeyValuePair<string, r_Expirable>(p.Key.Substring(as_Prefix.Length), p.Value)).ToList();
    }

    internal bool TryGet(int ai_Id, string as_Key, out r_Expirable ar_Item)
    {
      lock (mk_Sync)
        return Board(ai_Id).Items.TryGetValue(as_Key, out ar_Item);
    }

    /// <summary>Sets the key; with ab_AddOnly an existing key fails (false).</summary>
    internal bool Set(int ai_Id, string as_Key, r_Expirable ar_Item, bool ab_AddOnly)
    {
      r_Expirable? lr_Old = null;
      lock (mk_Sync)
      {
        var lk_Board = Board(ai_Id);
        if (lk_Board.Items.TryGetValue(as_Key, out var lr_Existing))
        {
          if (ab_AddOnly)
            return false;
          lr_Old = lr_Existing;
        }
        lk_Board.Items[as_Key] = ar_Item;
        lk_Board.Deleted.Remove(as_Key);
        lk_Board.Versions[as_Key] = ++lk_Board.Version;
      }
      Notify(ai_Id, lr_Old.HasValue ? e_BlackboardChangeType.Modify : e_BlackboardChangeType.Add, as_Key, lr_Old, ar_Item);
      return true;
    }

    internal bool Remove(int ai_Id, string as_Key, e_BlackboardChangeType ae_Type)
    {
      r_Expirable lr_Old;
      lock (mk_Sync)
      {
        var lk_Board = Board(ai_Id);
        if (!lk_Board.Items.TryGetValue(as_Key, out lr_Old))
          return false;
        lk_Board.Items.Remove(as_Key);
        lk_Board.Deleted.Add(as_Key);
        lk_Board.Versions[as_Key] = ++lk_Board.Version;
      }
      Notify(ai_Id, ae_Type, as_Key, lr_Old, null);
      return true;
    }

    internal bool TryGetChanges(int ai_Id, string as_Prefix, long? al_MinVersion, out long al_Version, out IEnumerable<KeyValuePair<string, r_Expirable>> ak_Changes)
    {
      lock (mk_Sync)
      {
        var lk_Board = Board(ai_Id);
        al_Version = lk_Board.Version;
        if (al_MinVersion.HasValue && al_MinVersion.Value > lk_Board.Version + 1)
        {
          ak_Changes = Enumerable.Empty<KeyValuePair<string, r_Expirable>>();
          return false;
        }
        ak_Changes = lk_Board.Versions
          .Where(p => p.Key.StartsWith(as_Prefix, StringComparison.Ordinal) && (!al_MinVersion.HasValue || p.Value > al_MinVersion.Value))
          .Where(p => al_MinVersion.HasValue || !lk_Board.Deleted.Contains(p.Key))
          .Select(p => new KeyValuePair<string, r_Expirable>(p.Key.Substring(as_Prefix.Length),
            lk_Board.Items.TryGetValue(p.Key, out var lr_Item) ? lr_Item : new r_Expirable(null)))
          .ToList();
        return true;
      }
    }

    internal int RemoveDeletionChanges(int ai_Id, string as_Prefix, long? al_MaxVersion)
    {
      lock (mk_Sync)
      {
        var lk_Board = Board(ai_Id);
        var lk_Drop = lk_Board.Deleted.Where(k => k.StartsWith(as_Prefix, StringComparison.Ordinal) && (!al_MaxVersion.HasValue || lk_Board.Versions[k] <= al_MaxVersion.Value)).ToList();
        foreach (var ls_Key in lk_Drop)
        {
          lk_Board.Deleted.Remove(ls_Key);
          lk_Board.Versions.Remove(ls_Key);
        }
        return lk_Drop.Count;
      }
    }

    internal bool TryGetAppliedVersion(int ai_Id, string as_Prefix, out long al_Version)
    {
      lock (mk_Sync)
        return Board(ai_Id).AppliedVersions.TryGetValue(as_Prefix, out al_Version);
    }

    internal void SetAppliedVersion(int ai_Id, string as_Prefix, long al_Version)
    {
      lock (mk_Sync)
        Board(ai_Id).AppliedVersions[as_Prefix] = al_Version;
    }

    internal bool RemoveAppliedVersion(int ai_Id, string as_Prefix)
    {
      lock (mk_Sync)
        return Board(ai_Id).AppliedVersions.Remove(as_Prefix);
    }

    private void Notify(int ai_Id, e_BlackboardChangeType ae_Type, string as_Key, r_Expirable? ar_Old, r_Expirable? ar_New)
    {
      List<k_Handler> lk_Handlers;
      lock (mk_Sync)
        lk_Handlers = mk_Handlers.Where(h => (h.Types & ae_Type) != 0 && as_Key.StartsWith(h.Prefix, StringComparison.Ordinal)).ToList();
      foreach (var lk_Handler in lk_Handlers)
        lk_Handler.Handler(ai_Id, lk_Handler.Prefix, ae_Type, as_Key.Substring(lk_Handler.Prefix.Length), ar_Old, ar_New);
    }

    #endregion

    #region IBlackboardManager / IMultiBlackboardManager

    public IBlackboard Get(string as_KeyPrefix) { return GetTracked(0, as_KeyPrefix); }
    public ITrackedBlackboard GetTracked(string as_KeyPrefix) { return GetTracked(0, as_KeyPrefix); }
    public IBlackboard Get(int ai_Id, string as_KeyPrefix) { return GetTracked(ai_Id, as_KeyPrefix); }
    public ITrackedBlackboard GetTracked(int ai_Id, string as_KeyPrefix) { return new k_BlackboardView(this, ai_Id, as_KeyPrefix ?? string.Empty); }
    public IMultiBlackboard GetMulti(string as_KeyPrefix) { return new k_MultiBlackboardView(this, as_KeyPrefix ?? string.Empty); }

    public int GetId(IBlackboard ak_Blackboard)
    {
      return ak_Blackboard.Id;
    }

    public IEnumerable<int> GetUsedIds(int ai_MinId, int ai_MaxId)
    {
      lock (mk_Sync)
        return mk_Boards.Where(p => p.Key >= ai_MinId && p.Key <= ai_MaxId && p.Value.Items.Count != 0).Select(p => p.Key).OrderBy(i => i).ToList();
    }

    public void AddChangeHandler(string as_KeyPrefix, e_BlackboardChangeType ae_ChangeTypes, BlackboardChangeHandler ak_Handler)
    {
      lock (mk_Sync)
        mk_Handlers.Add(new k_Handler { Prefix = as_KeyPrefix ?? string.Empty, Types = ae_ChangeTypes, Handler = ak_Handler });
    }

    public void RemoveChangeHandler(string as_KeyPrefix, e_BlackboardChangeType ae_ChangeTypes, BlackboardChangeHandler ak_Handler)
    {
      lock (mk_Sync)
        mk_Handlers.RemoveAll(h => h.Prefix == (as_KeyPrefix ?? string.Empty) && h.Types == ae_ChangeTypes && h.Handler == ak_Handler);
    }

    public void RemoveChangeHandler(BlackboardChangeHandler ak_Handler)
    {
      lock (mk_Sync)
        mk_Handlers.RemoveAll(h => h.Handler == ak_Handler);
    }

    #endregion
  }

  /// <summary>The keys of one board under a prefix, relative to it.</summary>
  internal sealed class k_BlackboardView : ITrackedBlackboard
  {
    private readonly k_BlackboardManager mk_Manager;
    private readonly string ms_Prefix;

    internal k_BlackboardView(k_BlackboardManager ak_Manager, int ai_Id, string as_Prefix)
    {
      mk_Manager = ak_Manager;
      Id = ai_Id;
      ms_Prefix = as_Prefix;
    }

    public int Id { get; }
    public string GetPrefix() { return ms_Prefix; }

    public r_Expirable this[string key]
    {
      get
      {
        if (!TryGetValue(key, out var lr_Item))
          throw new KeyNotFoundException("The key \"" + key + "\" is not on the blackboard.");
        return lr_Item;
      }
      set { mk_Manager.Set(Id, ms_Prefix + key, value, false); }
    }

    public ICollection<string> Keys { get { return mk_Manager.Items(Id, ms_Prefix).Select(p => p.Key).ToList(); } }
    public ICollection<r_Expirable> Values { get { return mk_Manager.Items(Id, ms_Prefix).Select(p => p.Value).ToList(); } }
    public int Count { get { return mk_Manager.Items(Id, ms_Prefix).Count; } }
    public bool IsReadOnly { get { return false; } }

    public void Add(string key, r_Expirable value)
    {
      if (!mk_Manager.Set(Id, ms_Prefix + key, value, true))
        throw new ArgumentException("The key \"" + key + "\" is already on the blackboard.", nameof(key));
    }

    public void Add(KeyValuePair<string, r_Expirable> item) { Add(item.Key, item.Value); }
    public void Clear() { RemoveAll("*"); }
    public bool Contains(KeyValuePair<string, r_Expirable> item) { return TryGetValue(item.Key, out var lr_Item) && lr_Item == item.Value; }
    public bool ContainsKey(string key) { return TryGetValue(key, out _); }
    public void CopyTo(KeyValuePair<string, r_Expirable>[] array, int arrayIndex) { mk_Manager.Items(Id, ms_Prefix).CopyTo(array, arrayIndex); }
    public IEnumerator<KeyValuePair<string, r_Expirable>> GetEnumerator() { return mk_Manager.Items(Id, ms_Prefix).GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    public bool Remove(string key) { return mk_Manager.Remove(Id, ms_Prefix + key, e_BlackboardChangeType.Remove); }
    public bool Remove(KeyValuePair<string, r_Expirable> item) { return Contains(item) && Remove(item.Key); }
    public bool TryGetValue(string key, out r_Expirable value) { return mk_Manager.TryGet(Id, ms_Prefix + key, out value); }

    public IEnumerable<KeyValuePair<string, r_Expirable>> FindAll(string as_KeySearchPattern)
    {
      var lk_Pattern = k_BlackboardManager.MakePattern(as_KeySearchPattern);
      return mk_Manager.Items(Id, ms_Prefix).Where(p => lk_Pattern.IsMatch(p.Key)).ToList();
    }

    public int RemoveAll(string as_KeySearchPattern)
    {
      return FindAll(as_KeySearchPattern).Count(p => Remove(p.Key));
    }

    public IEnumerable<KeyValuePair<string, r_Expirable>> FindExpired()
    {
      var lr_Now = DateTime.UtcNow;
      return mk_Manager.Items(Id, ms_Prefix).Where(p => p.Value.ExpirationTime < lr_Now).ToList();
    }

    public int RemoveExpired()
    {
      return FindExpired().Count(p => mk_Manager.Remove(Id, ms_Prefix + p.Key, e_BlackboardChangeType.Expired));
    }

    public bool TryGetAppliedVersion(out long al_Version) { return mk_Manager.TryGetAppliedVersion(Id, ms_Prefix, out al_Version); }

    /// <summary>Sets the changed entries (a null value removes the key) and keeps the version they bring the board to.</summary>
    public void ApplyChanges(long al_Version, IEnumerable<KeyValuePair<string, r_Expirable>> ak_ChangedPairs)
    {
      foreach (var lr_Pair in ak_ChangedPairs)
      {
        if (lr_Pair.Value.Value == null)
          Remove(lr_Pair.Key);
        else
          this[lr_Pair.Key] = lr_Pair.Value;
      }
      mk_Manager.SetAppliedVersion(Id, ms_Prefix, al_Version);
    }

    public bool RemoveAppliedVersion() { return mk_Manager.RemoveAppliedVersion(Id, ms_Prefix); }

    /// <summary>
    /// The entries changed after the given version (all present entries where none is given),
    /// removed ones with a null value; false where the board has not reached that version.
    /// </summary>
    public bool TryGetChanges(long? al_MinVersion, out long al_Version, out IEnumerable<KeyValuePair<string, r_Expirable>> ak_ChangedPairs)
    {
      return mk_Manager.TryGetChanges(Id, ms_Prefix, al_MinVersion, out al_Version, out ak_ChangedPairs);
    }

    public int RemoveDeletionChanges(long? al_MaxVersion) { return mk_Manager.RemoveDeletionChanges(Id, ms_Prefix, al_MaxVersion); }

    public void Dispose()
    {
    }
  }

  /// <summary>The keys under a prefix on several boards at once.</summary>
  internal sealed class k_MultiBlackboardView : IMultiBlackboard
  {
    private readonly k_BlackboardManager mk_Manager;
    private readonly string ms_Prefix;

    internal k_MultiBlackboardView(k_BlackboardManager ak_Manager, string as_Prefix)
    {
      mk_Manager = ak_Manager;
      ms_Prefix = as_Prefix;
    }

    public string GetPrefix() { return ms_Prefix; }

    public IEnumerable<KeyValuePair<int, KeyValuePair<string, r_Expirable>>> GetMultiple(IEnumerable<int> ak_Ids, string as_Key)
    {
      var lk_Result = new List<KeyValuePair<int, KeyValuePair<string, r_Expirable>>>();
      foreach (int li_Id in ak_Ids)
        if (mk_Manager.TryGet(li_Id, ms_Prefix + as_Key, out var lr_Item))
          lk_Result.Add(new KeyValuePair<int, KeyValuePair<string, r_Expirable>>(li_Id, new KeyValuePair<string, r_Expirable>(as_Key, lr_Item)));
      return lk_Result;
    }

    public IEnumerable<KeyValuePair<int, KeyValuePair<string, r_Expirable>>> FindAllMultiple(IEnumerable<int> ak_Ids, string as_KeySearchPattern)
    {
      return ak_Ids.SelectMany(id => mk_Manager.GetTracked(id, ms_Prefix).FindAll(as_KeySearchPattern)
        .Select(p => new KeyValuePair<int, KeyValuePair<string, r_Expirable>>(id, p))).ToList();
    }

    public void SetMultiple(IEnumerable<int> ak_Ids, string as_Key, r_Expirable ar_Item)
    {
      foreach (int li_Id in ak_Ids)
        mk_Manager.Set(li_Id, ms_Prefix + as_Key, ar_Item, false);
    }

    public int RemoveMultiple(IEnumerable<int> ak_Ids, string as_Key)
    {
      return ak_Ids.Count(id => mk_Manager.Remove(id, ms_Prefix + as_Key, e_BlackboardChangeType.Remove));
    }

    public int RemoveAllMultiple(IEnumerable<int> ak_Ids, string as_KeySearchPattern)
    {
      return ak_Ids.Sum(id => mk_Manager.GetTracked(id, ms_Prefix).RemoveAll(as_KeySearchPattern));
    }

    public void Dispose()
    {
    }
  }
}
