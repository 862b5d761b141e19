using System;
using System.Collections.Generic;

using Dralevio.Common.LogMessages;

namespace Dralevio.Longinus.Client;

/// <summary>
/// Defines the methods exposed by an object that has the 
/// ability to save log messages.
/// </summary>
public interface IMessageLogWithTime : IMessageLog
{
  /// <summary>
  /// Persists a LogMessage object to the store.
  /// </summary>
  void Write(DateTime ar_CreatedUtc, short aw_Type, e_LogLevel ae_Level, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters);
}
