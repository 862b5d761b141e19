using System;
using System.Collections.Generic;

using Dralevio.Common.LogMessages;

namespace Dralevio.Longinus.Client;

/// <summary>
/// Defines the methods exposed by an object that has ownership
/// for a LogManager instance.
/// </summary>
/// <remarks>
/// Implementations of this interface should ensure that the Dispose
/// method of the contained LogManager is called when the ILogManager
/// object is updated.
/// </remarks>
public interface ILogManager : IMessageLogWithTime
{
  int MessageCount { get; }

  /// <summary>
  /// Deletes the messages within the given range of sequence identifiers.
  /// </summary>
  int DeleteMessages(Int64 fromSequenceId, Int64 toSequenceId);

  /// <summary>
  /// Gets the creation time of the most recent message from the LogManager instance.
  /// </summary>
  /// <param name="lastMessageTime">An output parameter that gets populated
  /// with the creation time of the last message, in universal coordinated
  /// time (UTC).</param>
  /// <returns>A boolean value that indicates whether a last message time is
  /// available from the LogManager instance.</returns>
  bool TryGetLastMessageTime(out DateTime lastMessageTime);

  IEnumerable<ILogMessage> GetNewestMessages(int ai_MaxMessages, out long? firstSequenceId, out long? lastSequenceId);

  IEnumerable<ILogMessage> GetMessages(int? ai_MaxMessages, Predicate<ILogMessage> ak_Predicate, bool groupEqualMessages, out long? firstSequenceId, out long? lastSequenceNumber);

  int LimitMessagesTo(int messageCountLimit, int minimumCutSize);
}
