/*
 * Value paired with an expiration time, in a generic form and an object-typed form that follow the
 * same rules. Equality needs matching expiration times, either exact or within a given tolerance,
 * and equal values. A value that is an enumerable other than a string is compared through the
 * EqualsTo extension; any other value goes through object.Equals. The one-argument constructors
 * use NeverExpiredTime, and only the generic form converts to and from T.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Dralevio.Collections;
using Dralevio.Common;

namespace Dralevio.Common
{
  [Serializable]
  public struct r_Expirable<T> : IEquatable<r_Expirable<T>>
  {
    public readonly T Value;
    public readonly DateTime ExpirationTime;

    /// <summary>
    /// DateTime.MaxValue's ticks, marked UTC.
    /// </summary>
    public static readonly DateTime NeverExpiredTime = new(DateTime.MaxValue.Ticks, DateTimeKind.Utc);
    /// <summary>
    /// A span of exactly one day.
    /// </summary>
    public static readonly TimeSpan NeverExpiredTimeDiff = new(TimeSpan.TicksPerDay);

    public static bool operator ==(r_Expirable<T> left, r_Expirable<T> right)
      => Equals(left, right);

    public static bool operator !=(r_Expirable<T> left, r_Expirable<T> right)
      => !Equals(left, right);

    /// <summary>
    /// DateTime != compares ticks only, so the Kind of the two times is ignored. Only the left
    /// Value decides whether the enumerable comparison is used.
    /// </summary>
    public static bool Equals(r_Expirable<T> left, r_Expirable<T> right)
    {
      if (left.ExpirationTime != right.ExpirationTime)
        return false;

      if (left.Value is IEnumerable leftEnumerable and not string)
        return leftEnumerable.EqualsTo(right.Value as IEnumerable);

      return object.Equals(left.Value, right.Value);
    }

    /// <summary>
    /// The tolerance is inclusive. Example: expirations of 10:00:00 and 10:00:30 with a one-minute
    /// limit differ by 30 s, which is within 60 s, so the values are compared next.
    /// </summary>
    public static bool Equals(r_Expirable<T> left, r_Expirable<T> right, TimeSpan maxExpirationDiff)
    {
      if (Math.Abs(left.ExpirationTime.Ticks - right.ExpirationTime.Ticks) > maxExpirationDiff.Ticks)
        return false;

      if (left.Value is IEnumerable leftEnumerable and not string)
        return leftEnumerable.EqualsTo(right.Value as IEnumerable);

      return object.Equals(left.Value, right.Value);
    }

    /// <summary>
    /// Drops the expiration time.
    /// </summary>
    public static implicit operator T(r_Expirable<T> value)
      => value.Value;

    /// <summary>
    /// Builds a value that uses NeverExpiredTime.
    /// </summary>
    public static explicit operator r_Expirable<T>(T value)
      => new(value);

    public r_Expirable(T value, DateTime expirationTime)
    {
      Value = value;
      ExpirationTime = expirationTime;
    }

    public r_Expirable(T value)
      : this(value, NeverExpiredTime)
    { }

    public bool Equals(r_Expirable<T> other)
      => Equals(this, other);

    /// <summary>
    /// Unboxing an object of another type throws; the catch turns that, and any exception from the
    /// value comparison, into false.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      try
      {
        return Equals(this, (r_Expirable<T>)obj);
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// &lt;&lt; binds tighter than ^, so the time's hash is shifted 16 bits left before being XORed
    /// with the value's hash; a null value contributes 0.
    /// </summary>
    public override int GetHashCode()
      => (Value == null ? 0 : Value.GetHashCode()) ^ ExpirationTime.GetHashCode() << 16;

    public override string ToString()
    {
      if (Value == null)
        return "<null>";

      // "G" gives the current culture's general date and time, and " GMT" is appended whatever the
      // time's Kind.
      return Value.ToString() + " (expires " + ExpirationTime.ToString("G") + " GMT)";
    }
  }

  /// <summary>
  /// Object-typed form with the same equality, hashing and text rules, without conversion
  /// operators.
  /// </summary>
  [Serializable]
  public struct r_Expirable : IEquatable<r_Expirable>
  {
    public readonly object Value;
    public readonly DateTime ExpirationTime;

    public static readonly DateTime NeverExpiredTime = new(DateTime.MaxValue.Ticks, DateTimeKind.Utc);
    public static readonly TimeSpan NeverExpiredTimeDiff = new(TimeSpan.TicksPerDay);

    public static bool operator ==(r_Expirable left, r_Expirable right)
      => Equals(left, right);

    public static bool operator !=(r_Expirable left, r_Expirable right)
      => !Equals(left, right);

    public static bool Equals(r_Expirable left, r_Expirable right)
    {
      if (left.ExpirationTime != right.ExpirationTime)
        return false;

      if (left.Value is IEnumerable leftEnumerable and not string)
        return leftEnumerable.EqualsTo(right.Value as IEnumerable);

      return object.Equals(left.Value, right.Value);
    }

    public static bool Equals(r_Expirable left, r_Expirable right, TimeSpan maxExpirationDiff)
    {
      if (Math.Abs(left.ExpirationTime.Ticks - right.ExpirationTime.Ticks) > maxExpirationDiff.Ticks)
        return false;

      if (left.Value is IEnumerable leftEnumerable and not string)
        return leftEnumerable.EqualsTo(right.Value as IEnumerable);

      return object.Equals(left.Value, right.Value);
    }

    public r_Expirable(object value, DateTime expirationTime)
    {
      Value = value;
      ExpirationTime = expirationTime;
    }

    public r_Expirable(object value)
      : this(value, NeverExpiredTime)
    { }

    public bool Equals(r_Expirable other)
      => Equals(this, other);

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      try
      {
        return Equals(this, (r_Expirable)obj);
      }
      catch
      {
        return false;
      }
    }

    public override int GetHashCode()
      => (Value != null ? Value.GetHashCode() : 0) ^ ExpirationTime.GetHashCode() << 16;

    public override string ToString()
    {
      if (Value == null)
        return "<null>";

      return Value.ToString() + " (expires " + ExpirationTime.ToString("G") + " GMT)";
    }
  }
}
