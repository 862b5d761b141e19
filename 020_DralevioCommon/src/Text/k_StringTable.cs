using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Dralevio.Common.Text.Writer;

namespace Dralevio.Common.Text {
  /// <summary>
  /// Provides localized string table (LST) support.
  /// </summary>
  public class k_StringTable : IStringDictionary, IStringTable {
    /// <summary>
    /// Specifies the LCID for the any language in which case the LCID doesn't
    /// apply to that particular string id.
    /// </summary>
    public const ushort mw_AnyLcid = 65535;
    /// <summary>
    /// English language LCID used as the fail safe fallback language.
    /// </summary>
    public const int mi_DefaultFallbackLcid = 1033;
    /// <summary>
    /// Makes instances of the <see cref="k_StringTable"/> class thread safe.
    /// </summary>
    protected ReaderWriterLock SyncLock = new ReaderWriterLock();
    private readonly Dictionary<r_StringKey, string> mk_Strings;
    private readonly Dictionary<r_StringKey, k_StringInfo> mk_StringInfos;
    private readonly Dictionary<string, int> mk_NameCache;
    private int mi_FallbackLcid;
    private int mi_ActiveLcid;
    private readonly List<IStringLoader> mk_Loaders;
    private IStringMacroMap mk_MacroMap;

    /// <summary>
    /// Initializes a new instance of the <see cref="k_StringTable"/> class. 
    /// </summary>
    public k_StringTable(int ai_FallbackLcid) {
      mk_NameCache = new Dictionary<string, int>();
      mk_Strings = new Dictionary<r_StringKey, string>();
      mk_StringInfos = new Dictionary<r_StringKey, k_StringInfo>();
      mi_FallbackLcid = ai_FallbackLcid;
      mk_Loaders = new List<IStringLoader>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="k_StringTable"/> class. 
    /// </summary>
    public k_StringTable() : this(mi_DefaultFallbackLcid) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="k_StringTable"/> class.
    /// </summary>
    /// <param name="ai_StringCount">
    /// Expected number of strings (ID records). The value is used to allocate
    /// the internal string entry collection. If you know the number of the 
    /// string in advancem it can be used as an optimization.
    /// </param>
    /// <param name="ai_LangCount">
    /// Expected number of localized language variations of each string. This
    /// value is used to allocate the internal string variation collection. If
    /// you know the number of string variations, this value can be used 
    /// as an optimization.
    /// </param>
    /// <param name="ai_FallbackLcid">
    /// LCID of the preferred fallback language.
    /// </param>
    public k_StringTable(int ai_StringCount, int ai_LangCount, int ai_FallbackLcid) {
      mk_NameCache = new Dictionary<string, int>(ai_StringCount);
      mk_Strings = new Dictionary<r_StringKey, string>(ai_StringCount * ai_LangCount);
      mk_StringInfos = new Dictionary<r_StringKey, k_StringInfo>(ai_StringCount);
      mi_FallbackLcid = ai_FallbackLcid;
      mk_Loaders = new List<IStringLoader>();
    }

    private void ClearZerosFromCache() {
      var ak_ToRemove = new List<r_StringKey>();

      foreach (var ak_KeyValue in mk_Strings) {
        if (ak_KeyValue.Value == null) {
          ak_ToRemove.Add(ak_KeyValue.Key);
        }
      }

      foreach (var k in ak_ToRemove) {
        mk_Strings.Remove(k);
      }
    }

    /// <summary>
    /// Gets or sets the active LCID. The default value is the LCID of the
    /// current UI culture.
    /// </summary>
    public int ActiveLcid {
      get {
        return mi_ActiveLcid == 0 ? Thread.CurrentThread.CurrentUICulture.LCID : mi_ActiveLcid;
      }
      set {
        mi_ActiveLcid = value > 0 ? value : 0;
      }
    }

    /// <summary>
    /// Gets or sets the fallback to be used always as a last attempt to load
    /// a string. 
    /// </summary>
    public int FallbackLcid {
      get {
        return mi_FallbackLcid;
      }
      set {
        mi_FallbackLcid = value;
      }
    }

    private static string GetMissingString(int ai_Id) {
      try {
        using (var eventLog = new EventLog {Source = "SiteRemote Server"}) {
          eventLog.WriteEntry($"Missing String [ID: {ai_Id}]", EventLogEntryType.Error);
        }
      } catch {
      }

      return $"Missing String [ID: {ai_Id}]";
    }

    private static string GetMissingStringName(string as_Name) {
      return $"Missing String [Name: {as_Name}]";
    }

    private bool TryGetFromCache(int ai_Id, int[] ak_Lcids, bool ab_MarkNulls, out string as_String) {
      as_String = null;
      var lb_Null = false;

      foreach (int li_Lcid in ak_Lcids) {
        if (li_Lcid == mw_AnyLcid) {
          continue;
        }

        var lk_Key = new r_StringKey(ai_Id, li_Lcid);

        using (new r_ReaderLock(SyncLock)) {
          if (mk_Strings.TryGetValue(lk_Key, out as_String)) {
            if (as_String != null) {
              if (mk_MacroMap != null) {
                if (TryLoadInfoFromCache(ai_Id, li_Lcid, out var lk_StringInfo)) {
                  if (lk_StringInfo.IsExpandable) {
                    as_String = mk_MacroMap.Expand(as_String);
                  }
                }
              }

              return true;
            } 

            lb_Null = true;
          } else if (ab_MarkNulls) {
            using (new r_WriterLock(SyncLock)) {
              mk_Strings[lk_Key] = null;
            }
          }
        } 
      }

      return lb_Null;
    }

    private bool TryLoadInfoFromCache(int ai_Id, int[] ak_Lcids, out k_StringInfo ak_StringInfo) {
      using (new r_ReaderLock(SyncLock)) {
        foreach (var li_Lcid in ak_Lcids) {
          if (mk_StringInfos.TryGetValue(new r_StringKey(ai_Id, li_Lcid), out ak_StringInfo)) {
            return true;
          }
        }
      }

      ak_StringInfo = null;

      return false;
    }

    private bool TryLoadInfoFromCache(int ai_Id, int ai_Lcid, out k_StringInfo ak_StringInfo) {
      using (new r_ReaderLock(SyncLock)) {
        if (mk_StringInfos.TryGetValue(new r_StringKey(ai_Id, ai_Lcid), out ak_StringInfo) ||
            mk_StringInfos.TryGetValue(new r_StringKey(ai_Id, mw_AnyLcid), out ak_StringInfo)) {
          return true;
        }
      }

      return false;
    }

    private bool TryLoadFromLoaders(int ai_Id, int[] ak_Lcids) {
      using (new r_WriterLock(SyncLock, (int) TimeSpan.FromMinutes(2).TotalMilliseconds)) {
        foreach (var ak_Loader in mk_Loaders) {
          if (ak_Loader.TryLoad(ai_Id, ak_Lcids, this)) {
            return true;
          }
        }

        // We're not caching nulls immediately upon the first pass of the 
        // loaders. This enables additional attempts to load if any of the
        // loaders choose to initialize its cache after a miss. For instance,
        // some loaders may block a thread while doing an initial cache load.
        foreach (int li_Lcid in ak_Lcids) {
          var lk_Key = new r_StringKey(ai_Id, li_Lcid);

          if (li_Lcid != mw_AnyLcid && !mk_Strings.ContainsKey(lk_Key)) {
            mk_Strings[lk_Key] = null;
          }
        }
      }

      return false;
    }

    private bool TryResolveName(string as_Name, out int ai_Id) {
      using (new r_WriterLock(SyncLock)) {
        if (mk_NameCache.TryGetValue(as_Name, out ai_Id)) {
          return true;
        }

        foreach (var ak_Loader in mk_Loaders) {
          if (ak_Loader.TryResolveName(as_Name, this)) {
            return mk_NameCache.TryGetValue(as_Name, out ai_Id);
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Attempts to load a non-empty string where the string id is specified as the first
    /// parameter.
    /// </summary>
    /// <param name="ai_Id">
    /// Unique string id.
    /// </param>
    /// <param name="as_String">
    /// Output string. The output won't be null if the method returns true. 
    /// </param>
    public bool TryLoad(int ai_Id, out string as_String) {
      return TryLoad(ai_Id, ActiveLcid, out as_String);
    }

    /// <summary>
    /// Attempts to load a non-empty string where the string id and the language ISO code are
    /// specified as the first two input parameters.
    /// </summary>
    /// <param name="ai_Id">
    /// Unique string id.
    /// </param>
    /// <param name="as_String">
    /// Output string. The output won't be null if the method returns true.
    /// </param>
    public virtual bool TryLoad(int ai_Id, int ai_Lcid, out string as_String) {
      // We don't try to load a wildcard language async specific strings here
      // because there is not collection of those strings. When we do a load
      // of specific string language we still check a wildcard language. 

      int ai_LcidC = ai_Lcid & 0x3ff;
      var ak_Lcids = ai_LcidC == ai_Lcid ? new[] { ai_Lcid } : new[] { ai_Lcid, ai_LcidC };

      int li_FbLcidC = mi_FallbackLcid & 0x3ff;
      var ak_FbLcids = li_FbLcidC == mi_FallbackLcid ? new[] { mi_FallbackLcid, mw_AnyLcid } : new[] { mi_FallbackLcid, li_FbLcidC, mw_AnyLcid };
      if (ai_LcidC == li_FbLcidC) {
        ak_FbLcids = new int[] { mw_AnyLcid };
      }

      // Try loading from the cache. If it's successful and the string is NOT null, we're done.
      // If the string is null just record the fact that we found a string depsite it being
      // null. We won't return 'false' if the string is null and a string in the fallback
      // language was not found either.
      if (TryGetFromCache(ai_Id, ak_Lcids, false, out as_String)) {
        if (as_String != null) {
          return true;
        }

        // Try loading from fallback languages. If that's successful we're done.
        if (TryGetFromCache(ai_Id, ak_FbLcids, false, out as_String)) {
          return as_String != null;
        }
      }

      // The string was not successfully loaded from the cache - resolve it through the
      // registered string loaders. This is done synchronously, so the second lookup in
      // 'TryGetFromCache' only looks for what was NOT loaded earlier.

      var ak_CombLcids = new int[ak_Lcids.Length + ak_FbLcids.Length];
      Array.Copy(ak_Lcids, 0, ak_CombLcids, 0, ak_Lcids.Length);
      Array.Copy(ak_FbLcids, 0, ak_CombLcids, ak_Lcids.Length, ak_FbLcids.Length);

      return 
        TryLoadFromLoaders(ai_Id, ak_CombLcids) && 
        TryGetFromCache(ai_Id, ak_CombLcids, true, out as_String) && 
        as_String != null;
    }

    /// <summary>
    /// Attempts to load a non-empty string where the string name is specified as a first
    /// parameter.
    /// </summary>
    /// <param name="as_Name">
    /// Name of the string entry.
    /// </param>
    /// <param name="as_String">
    /// Output string. The output won't be null if the method returns true. 
    /// </param>
    public bool TryLoad(string as_Name, out string as_String) {
      return TryLoad(as_Name, ActiveLcid, out as_String);
    }

    /// <summary>
    /// Attempts to load a non-empty string where the string name and the language ISO code are
    /// specified as the first two input parameters.
    /// </summary>
    /// <param name="as_Name">
    /// Name of the string entry.
    /// </param>
    /// <param name="as_String">
    /// Output string. The output won't be null if the method returns true. 
    /// </param>
    public bool TryLoad(string as_Name, int ai_Lcid, out string as_String) {
      if (!TryResolveName(as_Name, out int li_Id)) {
        as_String = null;
        return false;
      }

      return TryLoad(li_Id, ai_Lcid, out as_String);
    }

    /// <summary>
    /// Attempts to load the <see cref="k_StringInfo"/> object corresponding to 
    /// the current UI culture or to any other language if the info is not available
    /// for this langauge, or to a fallback langauge.
    /// </summary>
    /// <param name="ai_Id">
    /// Unique string id.
    /// </param>
    /// <param name="ak_StringInfo">
    /// Output string info. The value won't be null if the function returns a true value.
    /// </param>
    public bool TryLoadInfo(int ai_Id, out k_StringInfo ak_StringInfo) {
      return TryLoadInfo(ai_Id, ActiveLcid, out ak_StringInfo);
    }

    /// <summary>
    /// Attempts to load the <see cref="k_StringInfo"/> object corresponding to 
    /// the language described by the LCID or to any other language if the info is not available
    /// for this langauge, or to a fallback langauge.
    /// </summary>
    /// <param name="ai_Id">
    /// Unique string id.
    /// </param>
    /// <param name="ak_StringInfo">
    /// Output string info. The value won't be null if the function returns a true value.
    /// </param>
    public virtual bool TryLoadInfo(int ai_Id, int ai_Lcid, out k_StringInfo ak_StringInfo) {
      var ai_LcidC = ai_Lcid & 0x3ff;
      var ak_Lcids = ai_LcidC != ai_Lcid ? new[] { ai_LcidC, ai_Lcid} : new[] { ai_Lcid } ;

      var li_FbLcidC = mi_FallbackLcid & 0x3ff;
      var ak_FbLcids = li_FbLcidC != mi_FallbackLcid ? new[] { li_FbLcidC, mi_FallbackLcid, mw_AnyLcid } : new[] { mi_FallbackLcid, mw_AnyLcid };
      if (ai_LcidC == li_FbLcidC) {
        ak_FbLcids = new int[] { mw_AnyLcid };
      }

      var ak_CombLcids = new int[ak_Lcids.Length + ak_FbLcids.Length];
      Array.Copy(ak_Lcids, 0, ak_CombLcids, 0, ak_Lcids.Length);
      Array.Copy(ak_FbLcids, 0, ak_CombLcids, ak_Lcids.Length, ak_FbLcids.Length);

      if (TryLoadInfoFromCache(ai_Id, ak_CombLcids, out ak_StringInfo)) {
        return true;
      }

      if (TryLoadFromLoaders(ai_Id, ak_CombLcids) && TryLoadInfoFromCache(ai_Id, ak_CombLcids, out ak_StringInfo)) {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Same as <see cref="Load(int)"/>
    /// </summary>
    public string this[int ai_Id] => Load(ai_Id);

    /// <summary>
    /// Same as <see cref="Load(int,int)"/>
    /// </summary>
    public string this[int ai_Id, int ai_Lcid] => Load(ai_Id, ai_Lcid);

    /// <summary>
    /// Same as <see cref="Load(string)"/>
    /// </summary>
    public string this[string as_Name] => Load(as_Name);

    /// <summary>
    /// Same as <see cref="Load(string,int)"/>
    /// </summary>
    public string this[string as_Name, int ai_Lcid] => Load(as_Name, ai_Lcid);

    /// <summary>
    /// Same as <see cref="k_StringTable.TryLoad(int,out string)"/>, except that if the lookup fails
    /// this method doesn't throw an exception. Instead it returns a description of the failure. 
    /// This means that this method never returns 'null' like <see cref="k_StringTable.TryLoad(int,out string)"/> can.
    /// </summary>
    public string Load(int ai_Id) {
      return Load(ai_Id, ActiveLcid);
    }

    /// <summary>
    /// Same as <see cref="k_StringTable.TryLoad(int,int,out string)"/>, except that if the lookup fails
    /// this method doesn't throw an exception. Instead it returns a description of the failure. 
    /// This means that this method never returns 'null' like <see cref="k_StringTable.TryLoad(int,out string)"/> can.
    /// </summary>
    public string Load(int ai_Id, int ai_Lcid) {
      return TryLoad(ai_Id, ai_Lcid, out var as_String) ? as_String : GetMissingString(ai_Id);
    }

    /// <summary>
    /// Same as <see cref="k_StringTable.TryLoad(string,out string)"/>, except that if the lookup fails
    /// this method doesn't throw an exception. Instead it returns a description of the failure. 
    /// This means that this method never returns 'null' like <see cref="k_StringTable.TryLoad(int,out string)"/> can.
    /// </summary>
    public string Load(string as_Name) {
      return Load(as_Name, ActiveLcid);
    }

    /// <summary>
    /// Same as <see cref="k_StringTable.TryLoad(string,int,out string)"/>, except that if the lookup fails
    /// this method doesn't throw an exception. Instead it returns a description of the failure. 
    /// This means that this method never returns 'null' like <see cref="k_StringTable.TryLoad(int,out string)"/> can.
    /// </summary>
    public string Load(string as_Name, int ai_Lcid) {
      return TryLoad(as_Name, ai_Lcid, out var as_String) ? as_String : GetMissingStringName(as_Name);
    }

    /// <summary>
    /// Same as <see cref="k_StringTable.TryLoadInfo(int,int,out k_StringInfo)"/>, except that if the lookup fails
    /// this method doesn't throw an exception. Instead it returns a special string information 
    /// (<see cref="k_StringInfo.Default"/>).
    /// </summary>
    public k_StringInfo LoadInfo(int ai_Id, int ai_Lcid) {
      return TryLoadInfo(ai_Id, ai_Lcid, out var ak_StringInfo) ? ak_StringInfo : k_StringInfo.Default;
    }

    /// <summary>
    /// Same as <see cref="k_StringTable.TryLoadInfo(int,int,out k_StringInfo)"/>, except that if the lookup fails
    /// this method doesn't throw an exception. Instead it returns a special string information 
    /// (<see cref="k_StringInfo.Default"/>).
    /// </summary>
    public k_StringInfo LoadInfo(int ai_Id) {
      return LoadInfo(ai_Id, ActiveLcid);
    }

    /// <summary>
    /// Clears the string cache.
    /// </summary>
    public void ClearCache() {
      using (new r_WriterLock(SyncLock)) {
        mk_Strings.Clear();
        mk_StringInfos.Clear();
        mk_NameCache.Clear();
      }
    }

    public IStringMacroMap MacroMap {
      get {
        return mk_MacroMap;
      }
      set {
        using (new r_WriterLock(SyncLock)) {
          mk_MacroMap = value;
        }
      }
    }

    public IEnumerable<IStringLoader> Loaders {
      get {
        using (new r_WriterLock(SyncLock)) {
          return mk_Loaders.ToArray();
        }
      }
    }
    
    public void AddLoader(IStringLoader ak_Loader) {
      using (new r_ReaderLock(SyncLock)) {
        if (mk_Loaders.Contains(ak_Loader)) {
          return;
        }

        using (new r_WriterLock(SyncLock)) {
          ClearZerosFromCache();
          mk_Loaders.Add(ak_Loader);
        }
      }
    }
    
    public void RemoveLoader(IStringLoader ak_Loader) {
      using (new r_WriterLock(SyncLock)) {
        mk_Loaders.Remove(ak_Loader);
      }
    }

    public void Add(int ai_Id, int ai_Lcid, string as_String) {
      var ak_Key = new r_StringKey(ai_Id, ai_Lcid);

      using (new r_ReaderLock(SyncLock)) {
        if (as_String == null && mk_Strings.ContainsKey(ak_Key)) {
          return;
        }

        using (new r_WriterLock(SyncLock)) {
          mk_Strings[ak_Key] = as_String;
        }
      }
    }

    public void AddInfo(int ai_Id, int ai_Lcid, k_StringInfo ak_StringInfo) {
      // If this string info doesn't contain a wildcard language we need to add a fallback to the
      // wildcard language which will be used as a fallback if there's no string information exactly
      // for this language.

      if (ai_Lcid != mw_AnyLcid) {
        using (new r_ReaderLock(SyncLock)) {
          if (mk_StringInfos.TryGetValue(new r_StringKey(ai_Id, mw_AnyLcid), out var lk_AnyStringInfo)) {
            ak_StringInfo.FallbackInfo = lk_AnyStringInfo;
          }
        }
      }

      // If the string info contains a name also Add a reverse name to id mapping.

      else if (ak_StringInfo.TryGetMetaProperty("Name", out var li_Name)) {
        using (new r_WriterLock(SyncLock)) {
          mk_NameCache[(string) li_Name] = ai_Id;
        }
      }

      // If we don't know if the string is expandable we check the cached string against the macro map.
      var ak_Key = new r_StringKey(ai_Id, ai_Lcid);

      if (ak_StringInfo.IsExpandableUndefined) {
        using (new r_ReaderLock(SyncLock)) {
          ak_StringInfo.IsExpandable = mk_Strings.TryGetValue(ak_Key, out var as_String) && mk_MacroMap != null && mk_MacroMap.IsExpandable(as_String);
        }

        ak_StringInfo.IsExpandableUndefined = false;
      }

      using (new r_WriterLock(SyncLock)) {
        mk_StringInfos[ak_Key] = ak_StringInfo;
      }
    }

    public void AddName(string as_Name, int ai_Id) {
      using (new r_WriterLock(SyncLock)) {
        mk_NameCache[as_Name] = ai_Id;
      }
    }
  }
}
