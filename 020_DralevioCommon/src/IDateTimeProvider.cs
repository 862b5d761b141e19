/*
 * Supplies the current time in UTC through a single property.
 */
using System;

namespace Dralevio.Common
{
  public interface IDateTimeProvider
  {
    DateTime UtcNow { get; }
  }
}
