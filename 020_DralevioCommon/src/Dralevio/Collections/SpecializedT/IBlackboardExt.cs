using System;
using System.Collections.Generic;

using Dralevio.Common;

namespace Dralevio.Collections.SpecializedT
{
  /// <summary>
  /// Shorthands over the blackboard contracts: the whole board of an id, an entry that expires
  /// after an age, and the entries of several boards under one key.
  /// </summary>
  public static class IBlackboardExt
  {
    /// <summary>The board of the id, with no key prefix.</summary>
    public static IBlackboard Get(this IMultiBlackboardManager ak_Manager, int ai_Id)
    {
      return ak_Manager.Get(ai_Id, string.Empty);
    }

    /// <summary>Sets the entry to the value, expiring the given age from now.</summary>
    public static void Set(this IBlackboard ak_Blackboard, string as_Key, object ak_Value, TimeSpan ar_ExpirationAge)
    {
      ak_Blackboard[as_Key] = new r_Expirable(ak_Value, DateTime.UtcNow + ar_ExpirationAge);
    }

    /// <summary>Sets the entry to the value, expiring at the given time (UTC).</summary>
    public static void Set(this IBlackboard ak_Blackboard, string as_Key, object ak_Value, DateTime ar_ExpirationTime)
    {
      ak_Blackboard[as_Key] = new r_Expirable(ak_Value, ar_ExpirationTime);
    }

    /// <summary>Sets the entry to a value that never expires.</summary>
    public static void SetValue(this IBlackboard ak_Blackboard, string as_Key, object ak_Value)
    {
      ak_Blackboard[as_Key] = new r_Expirable(ak_Value);
    }

    /// <summary>The value of the key as T; false where there is none or it is no T.</summary>
    public static bool TryGetValue<T>(this IBlackboard ak_Blackboard, string as_Key, out T ak_Value)
    {
      return ak_Blackboard.TryGet(as_Key, out ak_Value, out _);
    }

    /// <summary>The value of the key as T and its expiration time; false where there is none or it is no T.</summary>
    public static bool TryGet<T>(this IBlackboard ak_Blackboard, string as_Key, out T ak_Value, out DateTime ar_ExpirationTime)
    {
      if (ak_Blackboard.TryGetValue(as_Key, out r_Expirable lr_Item) && lr_Item.Value is T lk_Value)
      {
        ak_Value = lk_Value;
        ar_ExpirationTime = lr_Item.ExpirationTime;
        return true;
      }
      ak_Value = default;
      ar_ExpirationTime = default;
      return false;
    }
  }

  /// <summary>
  /// Single entries of the whole board of a blackboard manager (no key prefix).
  /// </summary>
  public static class IBlackboardManagerExt
  {
    public static void AddItem(IBlackboardManager ak_Manager, string as_Key, r_Expirable ar_Item)
    {
      using (var lk_Board = ak_Manager.Get(string.Empty))
        lk_Board.Add(as_Key, ar_Item);
    }

    /// <summary>The entry of the key; KeyNotFoundException where there is none.</summary>
    public static r_Expirable GetItem(IBlackboardManager ak_Manager, string as_Key)
    {
      using (var lk_Board = ak_Manager.Get(string.Empty))
        return lk_Board[as_Key];
    }

    public static List<KeyValuePair<string, r_Expirable>> FindAllItems(IBlackboardManager ak_Manager, string as_KeySearchPattern)
    {
      using (var lk_Board = ak_Manager.Get(string.Empty))
        return new List<KeyValuePair<string, r_Expirable>>(lk_Board.FindAll(as_KeySearchPattern));
    }

    public static bool RemoveItem(IBlackboardManager ak_Manager, string as_Key)
    {
      using (var lk_Board = ak_Manager.Get(string.Empty))
        return lk_Board.Remove(as_Key);
    }

    public static int RemoveAllItems(IBlackboardManager ak_Manager, string as_KeySearchPattern)
    {
      using (var lk_Board = ak_Manager.Get(string.Empty))
        return lk_Board.RemoveAll(as_KeySearchPattern);
    }

    public static void SetItem(IBlackboardManager ak_Manager, string as_Key, r_Expirable ar_Item)
    {
      using (var lk_Board = ak_Manager.Get(string.Empty))
        lk_Board[as_Key] = ar_Item;
    }

    /// <summary>The value of the key as T; null where there is none.</summary>
    public static T? GetNValue<T>(this IBlackboardManager ak_Manager, string as_Key) where T : struct
    {
      using (var lk_Board = ak_Manager.Get(string.Empty))
        return lk_Board.TryGetValue(as_Key, out r_Expirable lr_Item) && lr_Item.Value is T lk_Value ? lk_Value : (T?)null;
    }

    /// <summary>Sets the key to a value that never expires.</summary>
    public static void SetValue(this IBlackboardManager ak_Manager, string as_Key, object ak_Value)
    {
      using (var lk_Board = ak_Manager.Get(string.Empty))
        lk_Board[as_Key] = new r_Expirable(ak_Value);
    }

    /// <summary>Sets the key to a value that never expires unless it already holds an equal value.</summary>
    public static void CmpNSetValue(this IBlackboardManager ak_Manager, string as_Key, object ak_Value)
    {
      using (var lk_Board = ak_Manager.Get(string.Empty))
        if (!lk_Board.TryGetValue(as_Key, out r_Expirable lr_Item) || !Equals(lr_Item.Value, ak_Value))
          lk_Board[as_Key] = new r_Expirable(ak_Value);
    }

    /// <summary>The value of the key where it is there and a T.</summary>
    public static bool TryGetValue<T>(this IBlackboardManager ak_Manager, string as_Key, out T ak_Value)
    {
      using (var lk_Board = ak_Manager.Get(string.Empty))
        return lk_Board.TryGetValue<T>(as_Key, out ak_Value);
    }
  }

  /// <summary>A multi-blackboard bound to a set of ids; disposing it disposes the multi-blackboard.</summary>
  public sealed class k_MultiBlackboardAdapt : IDisposable
  {
    private readonly IMultiBlackboard mk_MultiBlackboard;
    private readonly IEnumerable<int> mk_Ids;

    public k_MultiBlackboardAdapt(IMultiBlackboard ak_MultiBlackboard, IEnumerable<int> ak_Ids)
    {
      mk_MultiBlackboard = ak_MultiBlackboard ?? throw new ArgumentNullException(nameof(ak_MultiBlackboard));
      mk_Ids = ak_Ids;
    }

    public IEnumerable<KeyValuePair<int, KeyValuePair<string, r_Expirable>>> GetMultiple(string as_Key)
    {
      return mk_MultiBlackboard.GetMultiple(mk_Ids, as_Key);
    }

    public void Dispose()
    {
      mk_MultiBlackboard.Dispose();
    }
  }
}
