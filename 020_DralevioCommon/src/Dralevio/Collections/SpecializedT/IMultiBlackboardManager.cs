/*
 * Two contracts: IMultiBlackboardManager hands out blackboards by integer id and key prefix, and
 * IMultiBlackboard reads, sets and removes one key across many ids in a single call. Multi-id
 * reads pair each id with a key-value pair, and the remove methods return an int. Change handlers
 * are added per prefix and change-type flags, and one removal overload takes only the handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Dralevio.Common;

namespace Dralevio.Collections.SpecializedT
{
  public interface IMultiBlackboard : IDisposable
  {
    string GetPrefix();

    IEnumerable<KeyValuePair<int, KeyValuePair<string, r_Expirable>>> GetMultiple(IEnumerable<int> ak_Ids, 
      string as_Key);
    IEnumerable<KeyValuePair<int, KeyValuePair<string, r_Expirable>>> FindAllMultiple(IEnumerable<int> ak_Ids, 
      string as_KeySearchPattern);

    void SetMultiple(IEnumerable<int> ak_Ids, string as_Key, r_Expirable ar_Item);
    
    int RemoveMultiple(IEnumerable<int> ak_Ids, 
      string as_Key);
    int RemoveAllMultiple(IEnumerable<int> ak_Ids,
      string as_KeySearchPattern);
  }

  public interface IMultiBlackboardManager
  {
    /// <summary>
    /// Takes a minimum and a maximum id to bound the listing.
    /// </summary>
    IEnumerable<int> GetUsedIds(int ai_MinId, int ai_MaxId);

    IBlackboard Get(int ai_Id, string as_KeyPrefix);

    IMultiBlackboard GetMulti(string as_KeyPrefix);

    ITrackedBlackboard GetTracked(int ai_Id, string as_KeyPrefix);
    int GetId(IBlackboard ak_Blackboard);
    void AddChangeHandler(string as_KeyPrefix, 
      e_BlackboardChangeType ae_ChangeTypes, 
      BlackboardChangeHandler ak_Handler);

    void RemoveChangeHandler(string as_KeyPrefix, 
      e_BlackboardChangeType ae_ChangeTypes, 
      BlackboardChangeHandler ak_Handler);

    void RemoveChangeHandler(BlackboardChangeHandler ak_Handler);


  }

}
