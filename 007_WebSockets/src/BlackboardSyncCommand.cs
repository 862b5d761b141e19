/*
 * Synchronizes a named blackboard with the server in both directions through one BoardSync
 * command. GetData collects the tracked board's changes since the local version, or all of them
 * when that version is missing or lies ahead of the latest, reads the target board's applied
 * version, and sends both with values converted to wire types. ProcessResult stores the latest
 * uploaded version under the local version key, decodes the returned values into .NET objects and
 * applies them to the target board from the server's diff version. GetData must run first, because
 * ProcessResult reuses the versions it records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Collections.SpecializedT;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Common.SyncFolder;
using Dralevio.Longinus.Common.Torrent;
using Newtonsoft.Json.Linq;
using Dralevio.Common;
using Dralevio.Common.FileSystem;
using FileInfo = Dralevio.Longinus.Client.Net.WebSockets.JsonRpc.FileInfo;

internal sealed class BlackboardSyncCommand : ClientCommandBase
{
    private readonly IBlackboardManager m_Blackboard;
    private readonly string m_Board;
    private readonly ILogger m_Logger;
    private readonly string m_Target;
    /// <summary>
    /// Version the last upload ended at; null means no earlier sync, so GetData sends every change.
    /// </summary>
    private long? m_LocalVersion;
    /// <summary>
    /// Set by GetData from the tracked board and persisted by ProcessResult as the next local
    /// version.
    /// </summary>
    private long m_LatestVersion;
    /// <summary>
    /// Stays -1 until GetData reads the target board's applied version; ProcessResult treats -1 as
    /// "not yet synced".
    /// </summary>
    private long m_RemoteVersion;

    /// <summary>
    /// Uses the caller's version instead of reading the one stored on the blackboard, as the other
    /// constructor does.
    /// </summary>
    public BlackboardSyncCommand(
        ILoggerFactory p_Factory,
        IBlackboardManager p_Blackboard,
        string p_Board,
        long? p_BoardVersion,
        string p_Target)
        : base(Command.BoardSync, 1)
    {
        Microsoft.Requires.NotNull(p_Blackboard, nameof(p_Blackboard));

        m_Blackboard = p_Blackboard;
        // Null board and target names become empty strings, so key building and board lookups
        // never see null.
        m_Board = p_Board ?? string.Empty;
        m_LocalVersion = p_BoardVersion;
        m_Target = p_Target ?? string.Empty;
        m_RemoteVersion = -1;
        m_Logger = p_Factory.Create(nameof(BlackboardSyncCommand));
    }

    public BlackboardSyncCommand(
        ILoggerFactory p_Factory,
        IBlackboardManager p_Blackboard,
        string p_Board,
        string p_Target)
        : base(Command.BoardSync, 1)
    {
        Microsoft.Requires.NotNull(p_Blackboard, nameof(p_Blackboard));

        m_Blackboard = p_Blackboard;
        m_Board = p_Board ?? string.Empty;
        // Reads the version that ProcessResult stored under the same key after the previous sync.
        m_LocalVersion = m_Blackboard.GetNValue<long>(GetLocalVersionKey());
        m_Target = p_Target ?? string.Empty;
        m_RemoteVersion = -1;
        m_Logger = p_Factory.Create(nameof(BlackboardSyncCommand));
    }

    /// <summary>
    /// Key is the class path prefix, then the board name, then the local version suffix, so each
    /// board keeps its own stored version.
    /// </summary>
    private string GetLocalVersionKey()
    {
        return Dralevio.Longinus.Common.Blackboard.k_ClassPath<Dralevio.Longinus.Common.Blackboard.Local>.FP + m_Board + Dralevio.Longinus.Common.Blackboard.Local.k_LocalVersion;
    }

    /// <summary>
    /// Only meaningful after GetData; before that it is the default 0.
    /// </summary>
    public long GetLatestVersion()
    {
        return m_LatestVersion;
    }

    public override ClientCommandData GetData()
    {
        bool sync_completely;
        IEnumerable<KeyValuePair<string, r_Expirable>> changes;

        using (ITrackedBlackboard v_Tracked = m_Blackboard.GetTracked(m_Board))
        {
            // On failure, a full change set is fetched only when the local version is more than
            // one ahead of the latest; for example local 10 and latest 5 gives 6 < 10, so all
            // changes are requested.
            if (!v_Tracked.TryGetChanges(m_LocalVersion, out m_LatestVersion, out changes))
            {
                if (m_LocalVersion != null && m_LatestVersion != -1 && (m_LatestVersion + 1) < m_LocalVersion.Value)
                {
                    v_Tracked.TryGetChanges(null, out m_LatestVersion, out changes);
                }
            }

            // Local 5 and latest 8 gives 9 < 5 as false, so the sync is partial; a null local
            // version short-circuits before .Value is read.
            sync_completely =
                m_LocalVersion == null ||
                (m_LatestVersion + 1) < m_LocalVersion.Value;

            // Because the sync is partial here, m_LocalVersion is known to be non-null.
            if (!sync_completely && new Random(Environment.TickCount).Next(10) == 0)
            {
                // Remove deletion changes in about one of ten partial syncs.
                v_Tracked.RemoveDeletionChanges(m_LocalVersion.Value);
            }
        }

        using (IBlackboard v_LocalBoard = m_Blackboard.Get(m_Target))
        {
            // The server is asked for versions after the last applied one, hence the increment.
            if (v_LocalBoard.TryGetAppliedVersion(out m_RemoteVersion))
                m_RemoteVersion++;
        }

        m_Logger.Debug(
            "Upload {count} changes. Completely synchronized: {completely}",
            changes.Count(),
            sync_completely ? "YES" : "NO");

        // A missing local version is sent as -1.
        return new ClientCommandData(
            Command.BoardSync,
            changes.Select(ToBlackboardValue).ToArray(),
            m_LatestVersion,
            m_LocalVersion ?? -1,
            m_RemoteVersion);
    }

    /// <summary>
    /// Converts a received JSON value of the given value type into its .NET value.
    /// </summary>
    private object JTokenToDotNetValue(string p_ValueType, Newtonsoft.Json.Linq.JToken p_Value)
    {
        // Each type name matches one produced by ToJsonValueType; any name not listed below yields
        // null.
        if (string.IsNullOrEmpty(p_ValueType))
        {
            // We haven't defined a type (e.g. it's null)
            return null;
        }

        switch (p_ValueType)
        {
            case "FileInfo":
                // Wire FileInfo fields are copied onto the internal file type, with the
                // modification time converted to UTC.
                FileInfo v_FileInfo = p_Value.ToObject<FileInfo>();
                return new k_FileInfo(v_FileInfo.Directory, v_FileInfo.Name)
                {
                    LastWriteTimeUtc = v_FileInfo.Modified.UtcDateTime,
                    Length = v_FileInfo.Size,
                };
            case "SyncTask":
                SyncTask v_SyncTask = p_Value.ToObject<SyncTask>();
                return new k_SyncTask
                {
                    DestinationDir = v_SyncTask.DestinationDir,
                    MinSyncTimeUtc = v_SyncTask.MinSyncTime.UtcDateTime,
                    State = v_SyncTask.State,
                    TorrentInfoHash64 = v_SyncTask.TorrentInfoHash64,
                    TorrentTask = new k_TorrentTask
                    {
                        DownloadDir = v_SyncTask.TorrentTask.DownloadDir,
                        IsRunning = v_SyncTask.TorrentTask.IsRunning,
                        Overwrite = v_SyncTask.TorrentTask.Overwrite,
                        Sync = v_SyncTask.TorrentTask.Sync,
                        TorrentBytes = v_SyncTask.TorrentTask.TorrentBytes
                    }
                };
            case "TorrentPeerInfoList":
                return ToTorrentPeerInfoList(p_Value);

            case "Version":
                // Version travels as a string; Parse throws on a bad format, which ProcessResult
                // catches per value.
                return System.Version.Parse(p_Value.ToObject<string>());
            case "Bool":
                return p_Value.ToObject<bool>();
            case "Byte":
                return p_Value.ToObject<byte>();
            case "Int32":
                return p_Value.ToObject<int>();
            case "Long":
                return p_Value.ToObject<long>();
            case "Short":
                return p_Value.ToObject<short>();
            case "Float":
                return p_Value.ToObject<float>();
            case "Double":
                return p_Value.ToObject<double>();
            case "String":
                return p_Value.ToObject<string>();
            case "Boolean[]":
                return p_Value.ToObject<bool[]>();
            case "Byte[]":
                return p_Value.ToObject<byte[]>();
            case "Int32[]":
                return p_Value.ToObject<int[]>();
            case "Int64[]":
                return p_Value.ToObject<long[]>();
            case "Int16[]":
                return p_Value.ToObject<short[]>();
            case "Single[]":
                return p_Value.ToObject<float[]>();
            case "Double[]":
                return p_Value.ToObject<double[]>();
            case "String[]":
                return p_Value.ToObject<string[]>();
            default:
                break;
        }

        return null;
    }

    /// <summary>
    /// Expects an array token; each child is deserialized into one peer entry, keeping order.
    /// </summary>
    private static object ToTorrentPeerInfoList(Newtonsoft.Json.Linq.JToken p_Value)
    {
        List<JToken> v_Array = p_Value.ToList();
        List<k_TorrentPeerInfo> v_List = new List<k_TorrentPeerInfo>(v_Array.Count);

        foreach (JToken v_Token in v_Array)
        {
            k_TorrentPeerInfo v_Info = v_Token.ToObject<k_TorrentPeerInfo>();
            v_List.Add(v_Info);
        }

        return v_List;
    }

    /// <summary>
    /// Maps internal objects to their wire types; any other value, including primitives and arrays,
    /// passes through as is.
    /// </summary>
    private static object JTokenToJsonValue(object p_Value)
    {
        if (p_Value == null)
            return null;
        if (p_Value is k_FileInfo)
            return FileInfo.FromFileInfo((k_FileInfo) p_Value);
        if (p_Value is k_MachineSyncTaskState)
            return MachineSyncTaskState.FromMachineSyncTaskState((k_MachineSyncTaskState) p_Value);
        if (p_Value is k_TorrentPeerState)
            return TorrentPeerState.FromPeerState((k_TorrentPeerState) p_Value);

        return p_Value;
    }
    /// <summary>
    /// Checks run against exact types; the returned name tells the receiver how to decode the
    /// value.
    /// </summary>
    private string ToJsonValueType(object p_Value)
    {
        if (p_Value == null)
            return null;

        if (p_Value is bool)
            return "Bool";
        if (p_Value is byte)
            return "Byte";
        if (p_Value is int)
            return "Int32";
        if (p_Value is long)
            return "Long";
        if (p_Value is short)
            return "Short";
        if (p_Value is float)
            return "Float";
        if (p_Value is double)
            return "Double";
        if (p_Value is string)
            return "String";

        if (p_Value is bool[])
            return "Boolean[]";
        if (p_Value is byte[])
            return "Byte[]";
        if (p_Value is int[])
            return "Int32[]";
        if (p_Value is long[])
            return "Int64[]";
        if (p_Value is short[])
            return "Int16[]";
        if (p_Value is float[])
            return "Single[]";
        if (p_Value is double[])
            return "Double[]";
        if (p_Value is string[])
            return "String[]";

        if (p_Value is Version)
            return "Version";
        if (p_Value is k_FileInfo)
            return "FileInfo";
        if (p_Value is k_MachineSyncTaskState)
            return "MachineSyncTaskState";
        if (p_Value is k_TorrentPeerState)
            return "TorrentPeerState";
        if (p_Value is ClientProductFeatures)
            return "ClientProductFeatures";

        // The value is still sent, but with a null type, which the decoder turns into null.
        m_Logger.Warn("Failed to encode value of unknown type: {value} (Type: {type})", p_Value, p_Value.GetType()
            .Name);
        return null;
    }

    public override Type GetResultType()
    {
        // ProcessResult casts the response to this type.
        return typeof(BlackboardResult);
    }

    /// <summary>
    /// Type and Value are derived separately from the same stored value, so an unknown type still
    /// carries its raw value.
    /// </summary>
    BlackboardValue ToBlackboardValue(KeyValuePair<string, r_Expirable> p_Value)
    {
        return new BlackboardValue
        {
            ExpirationTime = p_Value.Value.ExpirationTime,
            Key = p_Value.Key,
            Type = ToJsonValueType(p_Value.Value.Value),
            Value = JTokenToJsonValue(p_Value.Value.Value)
        };
    }

    public override void ProcessResult(ClientCommandResult p_Result)
    {
        SetCompleted(true);
        // The latest version is stored before the response is applied, so it stays saved even if
        // applying fails below.
        m_Blackboard.SetValue(GetLocalVersionKey(), m_LatestVersion);

        BlackboardResult p_Boards = (BlackboardResult) p_Result;
        long v_DiffStartVersion = p_Boards.StcVersion;
        // Only used for the log; for example a diff start of 3 with remote 7 gives 4 < 7, reported
        // as syncing.
        bool v_Syncing = m_RemoteVersion == -1 || ((v_DiffStartVersion != -1) && ((v_DiffStartVersion + 1) < m_RemoteVersion));

        long v_Entries = 0;
        // A diff start of -1 means the server sent nothing to apply.
        if (v_DiffStartVersion != -1)
        {
            try
            {
                List<KeyValuePair<string, r_Expirable>> v_Changes = new List<KeyValuePair<string, r_Expirable>>(p_Boards.Values.Count);

                foreach (BlackboardValueResult v_NonDotNetValue in p_Boards.Values)
                {
                    try
                    {
                        // Values that are not already tokens are wrapped in a JValue so ToObject
                        // can decode them.
                        var v_DotNetValue = JTokenToDotNetValue(v_NonDotNetValue.Type,
                           v_NonDotNetValue.Value as JToken ?? new JValue(v_NonDotNetValue.Value));

                        v_Changes.Add(new KeyValuePair<string, r_Expirable>(
                                v_NonDotNetValue.Key,
                                new r_Expirable(v_DotNetValue, v_NonDotNetValue.ExpirationTime.UtcDateTime)));
                    }
                    catch (Exception ex)
                    {
                        m_Logger.Info(ex, "Failed to deserialize value {value} of type {type}. Error: {message}",
                            v_NonDotNetValue.Value, v_NonDotNetValue.Type, ex.Message);
                    }
                }

                v_Entries = v_Changes.Count();

                using (IBlackboard v_Blackboard = m_Blackboard.Get(m_Target))
                {
                    // Changes apply from the server's diff start version, not from the version
                    // GetData sent.
                    v_Blackboard.ApplyChanges(v_DiffStartVersion, v_Changes);

                    foreach (KeyValuePair<string, r_Expirable> v_Item in v_Changes)
                    {
                        m_Logger.Info("Applied board change: [{key}] = '{value}'", v_Item.Key,
                            v_Item.Value.Value ?? "NULL");
                    }
                }
            }
            catch (Exception p_Exception)
            {
                m_Logger.Debug(p_Exception, "Failed to apply board sync entities");
                return;
            }
        }

        m_Logger.Debug("Download {count} changes. Synchronized: {synced}", v_Entries,
            v_Syncing ? "YES" : "NO");
    }
}
