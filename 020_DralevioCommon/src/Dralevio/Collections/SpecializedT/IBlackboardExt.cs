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
