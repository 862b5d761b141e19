using System;

using Dralevio.Common;

namespace Dralevio.Collections.SpecializedT
{
  [Flags]
  [Serializable]
  public enum e_BlackboardChangeType : byte
  {
    Remove       = 0x01,
    Add          = 0x02,
    Modify       = 0x04,
    Set          = Add | Modify,
    Expired      = 0x08,
    All          = Set | Remove | Expired,
    StandardChange = Set | Remove,
  }

  public delegate void BlackboardChangeHandler(int id, 
    string prefix,
    e_BlackboardChangeType ae_ChangeType,
    string relativeKey, 
    r_Expirable? ar_OldItem,
    r_Expirable? ar_NewItem);

  /// <summary>
  /// A repository of values with some interesting specific features:
  /// keys can be an arbitrary string
  /// by an access key or by a search pattern, beeing notified about changes to items.
  /// values are r_Expirable structures.
  /// </summary>
  public interface IBlackboardManager
  {
    IBlackboard Get(string as_KeyPrefix);
    ITrackedBlackboard GetTracked(string as_KeyPrefix);
    void AddChangeHandler(string as_KeyPrefix,
      e_BlackboardChangeType ae_ChangeTypes,
      BlackboardChangeHandler ak_Handler);

    void RemoveChangeHandler(string as_KeyPrefix,
      e_BlackboardChangeType ae_ChangeTypes, 
      BlackboardChangeHandler ak_Handler);

    void RemoveChangeHandler(BlackboardChangeHandler ak_Handler);
  }
}
