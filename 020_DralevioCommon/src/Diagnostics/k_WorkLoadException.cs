/*
 * Carries the limiter that refused work, the load it measured and its limit, and formats the load
 * and the limit into the message. All three are public readonly fields set once here.
 */
using System;

namespace Dralevio.Common.Diagnostics
{
  /// <summary>
  /// Exception thrown when work load limit has been exceeded
  /// </summary>
  public class k_WorkLoadException<T> : Exception
  {
    /// <summary>
    /// Work load meter that caused exception
    /// </summary>
    public readonly IWorkLoadLimiter<T> Limiter;

    /// <summary>
    /// Work load that caused exception
    /// </summary>
    public readonly T Load;

    /// <summary>
    /// Maximum load allowed
    /// </summary>
    public readonly T MaxLoad;

    /// <summary>
    /// Constructor
    /// </summary>
    public k_WorkLoadException(IWorkLoadLimiter<T> ak_Limiter, T ak_Load, T ak_MaxLoad) : base(String.Format("Work load {0} exceeds threshold value {1}.", ak_Load, ak_MaxLoad))
    {
      // Keeping the limiter lets a handler inspect it or Reset it.
      Limiter = ak_Limiter;
      Load = ak_Load;
      MaxLoad = ak_MaxLoad;
    }
  }
}
