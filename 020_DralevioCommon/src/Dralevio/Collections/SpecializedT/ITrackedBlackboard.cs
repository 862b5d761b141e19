/*
 * Adds version-based change retrieval to a blackboard, with an optional minimum version for
 * reading changes and an optional maximum version for removing them.
 */
using System.Collections;
using System.Collections.Generic;

using Dralevio.Common;

namespace Dralevio.Collections.SpecializedT
{
  public interface ITrackedBlackboard : IBlackboard
  {
    bool TryGetChanges(long? al_MinVersion, 
                    out long al_Version, 
                    out IEnumerable<KeyValuePair<string, r_Expirable>> ak_ChangedPairs);
    
    int RemoveDeletionChanges(long? al_MaxVersion);
  }
}
