/*
 * A string-keyed dictionary of r_Expirable values with an Id and a prefix. It adds pattern-based
 * find and remove, expired-item lookup, and an applied version stored by ApplyChanges together
 * with the changed pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Dralevio.Common;

namespace Dralevio.Collections.SpecializedT
{
  public interface IBlackboard : IDictionary<string, r_Expirable>, IDisposable
  {
    int Id { get; }
    string GetPrefix();
    IEnumerable<KeyValuePair<string, r_Expirable>> FindAll(string as_KeySearchPattern);
    int RemoveAll(string as_KeySearchPattern);
    IEnumerable<KeyValuePair<string, r_Expirable>> FindExpired();
    int RemoveExpired();
    bool TryGetAppliedVersion(out long al_Version);
    void ApplyChanges(long al_Version, IEnumerable<KeyValuePair<string, r_Expirable>> ak_ChangedPairs);
    bool RemoveAppliedVersion();
  }
}
