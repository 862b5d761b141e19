/*
 * Treats two ExecutableAccess values as equal by Path, ignoring case under invariant culture, when
 * both have a Path. When either Path is null it compares by Guid instead, and the hash makes the
 * same choice for each object.
 */
using GarmeVan.Common.Contracts.Service;
using System;
using System.Collections.Generic;

internal sealed class ExecutableAccessComparer : IEqualityComparer<ExecutableAccess>
{
  public bool Equals(ExecutableAccess x, ExecutableAccess y)
  {
    if (ReferenceEquals(x, y))
      return true;
    if (x == null || y == null)
      return false;
    return x.Path == null || y.Path == null ? x.Guid == y.Guid : x.Path.Equals(y.Path, StringComparison.InvariantCultureIgnoreCase);
  }

  public int GetHashCode(ExecutableAccess obj)
  {
    if (obj == null)
      return 0;
    return obj.Path == null ? obj.Guid.GetHashCode() : StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.Path);
  }
}
