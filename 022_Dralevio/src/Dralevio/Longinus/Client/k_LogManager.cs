using System;
using System.Collections.Generic;
using System.Linq;

using Dralevio.Common.LogMessages;

namespace Dralevio.Longinus.Client;

/// <summary>
/// The client's log messages kept for upload: each written message gets the next sequence id; uploaded ranges are
/// deleted by id, and the store is cut down from the oldest end.
/// </summary>
public class k_LogManager : ILogManager
{
  private readonly SortedList<long, ILogMessage> mk_Messages = new SortedList<long, ILogMessage>();
  private long ml_NextSequenceId;

  public k_LogManager(string as_DefaultFacility)
  {
    DefaultFacility = as_DefaultFacility;
  }

  public event LogMessageHandler MessageWritten;

  public string DefaultFacility { get; }

  public IEnumerable<ILogMessage> LastMessages
  {
    get
    {
      lock (mk_Messages)
        return mk_Messages.Values.ToArray();
    }
  }

  public int MessageCount
  {
    get
    {
      lock (mk_Messages)
        return mk_Messages.Count;
    }
  }

  public void Write(DateTime ar_CreatedUtc, short aw_Type, e_LogLevel ae_Level, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters)
  {
    var lk_Message = new k_LogMessage(ar_CreatedUtc, aw_Type, ae_Level, as_Facility ?? DefaultFacility, as_Text, ak_Parameters);
    lock (mk_Messages)
      mk_Messages.Add(ml_NextSequenceId++, lk_Message);
    MessageWritten?.Invoke(lk_Message);
  }

  public void Write(short aw_Type, e_LogLevel ae_Level, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters)
    => Write(DateTime.UtcNow, aw_Type, ae_Level, as_Facility, as_Text, ak_Parameters);

  public void Notification(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters)
    => Write(aw_Type, e_LogLevel.Notification, as_Facility, as_Text, ak_Parameters);

  public void Warning(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters)
    => Write(aw_Type, e_LogLevel.Warning, as_Facility, as_Text, ak_Parameters);

  public void Error(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters)
    => Write(aw_Type, e_LogLevel.Error, as_Facility, as_Text, ak_Parameters);

  public void Notification(string as_Text) => Write(0, e_LogLevel.Notification, DefaultFacility, as_Text, null);

  public void Warning(string as_Text) => Write(0, e_LogLevel.Warning, DefaultFacility, as_Text, null);

  public void Error(string as_Text) => Write(0, e_LogLevel.Error, DefaultFacility, as_Text, null);

  public int DeleteMessages(long fromSequenceId, long toSequenceId)
  {
    lock (mk_Messages)
    {
      var lk_Ids = mk_Messages.Keys.Where(id => id >= fromSequenceId && id <= toSequenceId).ToArray();
      foreach (var id in lk_Ids)
        mk_Messages.Remove(id);
      return lk_Ids.Length;
    }
  }

  public bool TryGetLastMessageTime(out DateTime lastMessageTime)
  {
    lock (mk_Messages)
    {
      lastMessageTime = mk_Messages.Count == 0 ? default : mk_Messages.Values[mk_Messages.Count - 1].UtcTime;
      return mk_Messages.Count != 0;
    }
  }

  public IEnumerable<ILogMessage> GetNewestMessages(int ai_MaxMessages, out long? firstSequenceId, out long? lastSequenceId)
  {
    lock (mk_Messages)
    {
      var lk_Newest = mk_Messages.Skip(Math.Max(0, mk_Messages.Count - ai_MaxMessages)).ToArray();
      firstSequenceId = lk_Newest.Length == 0 ? null : lk_Newest[0].Key;
      lastSequenceId = lk_Newest.Length == 0 ? null : lk_Newest[lk_Newest.Length - 1].Key;
      return lk_Newest.Select(p => p.Value).ToArray();
    }
  }

  /// <summary>
  /// The oldest messages the predicate takes, at most ai_MaxMessages of them; with groupEqualMessages a message equal to
  /// an earlier one in type, level, facility and text is left out. The ids span the messages looked at.
  /// </summary>
  public IEnumerable<ILogMessage> GetMessages(int? ai_MaxMessages, Predicate<ILogMessage> ak_Predicate, bool groupEqualMessages, out long? firstSequenceId, out long? lastSequenceNumber)
  {
    var lk_Result = new List<ILogMessage>();
    firstSequenceId = lastSequenceNumber = null;
    lock (mk_Messages)
    {
      foreach (var lk_Pair in mk_Messages)
      {
        if (ai_MaxMessages.HasValue && lk_Result.Count >= ai_MaxMessages.Value)
          break;
        firstSequenceId ??= lk_Pair.Key;
        lastSequenceNumber = lk_Pair.Key;
        var lk_Message = lk_Pair.Value;
        if (ak_Predicate != null && !ak_Predicate(lk_Message))
          continue;
        if (groupEqualMessages && lk_Result.Any(m => m.Type == lk_Message.Type && m.Level == lk_Message.Level && m.Facility == lk_Message.Facility && m.Text == lk_Message.Text))
          continue;
        lk_Result.Add(lk_Message);
      }
    }
    return lk_Result;
  }

  /// <summary>Removes the oldest messages above the limit, at least minimumCutSize of them once the limit is passed.</summary>
  public int LimitMessagesTo(int messageCountLimit, int minimumCutSize)
  {
    lock (mk_Messages)
    {
      if (mk_Messages.Count <= messageCountLimit)
        return 0;
      int li_Cut = Math.Min(mk_Messages.Count, Math.Max(mk_Messages.Count - messageCountLimit, minimumCutSize));
      for (int i = 0; i < li_Cut; i++)
        mk_Messages.RemoveAt(0);
      return li_Cut;
    }
  }
}
