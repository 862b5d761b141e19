/*
 * Supplies the current UTC time through IDateTimeProvider, read anew on every access.
 */
using System;

namespace Dralevio.Common
{
  public class DateTimeProvider : IDateTimeProvider
  {
    public DateTime UtcNow
      => DateTime.UtcNow;
  }
}
