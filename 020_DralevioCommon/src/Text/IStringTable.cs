using System.Collections.Generic;

namespace Dralevio.Common.Text
{
    /// <summary>Texts by id or name and LCID.</summary>
    public interface IStringTable
    {
        int ActiveLcid { get; set; }
        int FallbackLcid { get; set; }
        bool TryLoad(int ai_Id, out string as_String);
        bool TryLoad(int ai_Id, int ai_Lcid, out string as_String);
        bool TryLoad(string as_Name, out string as_String);
        bool TryLoad(string as_Name, int ai_Lcid, out string as_String);
        bool TryLoadInfo(int ai_Id, out k_StringInfo ak_StringInfo);
        bool TryLoadInfo(int ai_Id, int ai_Lcid, out k_StringInfo ak_StringInfo);
        string this[int ai_Id] { get; }
        string this[int ai_Id, int ai_Lcid] { get; }
        string this[string as_Name] { get; }
        string this[string as_Name, int ai_Lcid] { get; }
        string Load(int ai_Id);
        string Load(int ai_Id, int ai_Lcid);
        string Load(string as_Name);
        string Load(string as_Name, int ai_Lcid);
        k_StringInfo LoadInfo(int ai_Id);
        k_StringInfo LoadInfo(int ai_Id, int ai_Lcid);
    }

    /// <summary>The editable side of a string table: texts, infos, names and loaders.</summary>
    public interface IStringDictionary
    {
        IStringMacroMap MacroMap { get; set; }
        IEnumerable<IStringLoader> Loaders { get; }
        void AddLoader(IStringLoader ak_Loader);
        void RemoveLoader(IStringLoader ak_Loader);
        void Add(int ai_Id, int ai_Lcid, string as_String);
        void AddInfo(int ai_Id, int ai_Lcid, k_StringInfo ak_StringInfo);
        void AddName(string as_Name, int ai_Id);
        void ClearCache();
    }

    /// <summary>Loads the texts of an id (trying the LCIDs in order) or resolves a name into a dictionary.</summary>
    public interface IStringLoader
    {
        bool TryLoad(int ai_Id, int[] ak_Lcids, IStringDictionary ak_StringDictionary);
        bool TryResolveName(string as_Name, IStringDictionary ak_StringDictionary);
    }

    /// <summary>Creates string tables, empty or loading from an input URI ("file://...").</summary>
    public interface IStringTableFactory
    {
        IStringTable Create();
        IStringTable Create(string as_InputUri);
    }

    /// <summary>Expands "$(Name)" and "$(Name:Argument)" macros in texts.</summary>
    public interface IStringMacroMap
    {
        string Expand(string as_Text);
        bool IsExpandable(string as_Text);
        void AddDynamicMapping(string as_Name, IStringMacroResolver ak_Resolver);
    }

    /// <summary>Gives the value of a dynamic macro for its argument.</summary>
    public interface IStringMacroResolver
    {
        string Resolve(string as_Argument);
    }

    /// <summary>Resolves "$(String:id)" or "$(String:name)" through a string table.</summary>
    public class k_StringTableMacroResolver : IStringMacroResolver
    {
        private readonly IStringDictionary mk_Dictionary;

        public k_StringTableMacroResolver(IStringDictionary ak_Dictionary)
        {
            mk_Dictionary = ak_Dictionary;
        }

        public string Resolve(string as_Argument)
        {
            var lk_Table = (IStringTable)mk_Dictionary;
            return int.TryParse(as_Argument, out int li_Id) ? lk_Table.Load(li_Id) : lk_Table.Load(as_Argument);
        }
    }

    /// <summary>A text's key: id and LCID.</summary>
    public struct r_StringKey : System.IEquatable<r_StringKey>
    {
        public readonly int Id;
        public readonly int Lcid;

        public r_StringKey(int ai_Id, int ai_Lcid)
        {
            Id = ai_Id;
            Lcid = ai_Lcid;
        }

        public bool Equals(r_StringKey ar_Other)
        {
            return Id == ar_Other.Id && Lcid == ar_Other.Lcid;
        }

        public override bool Equals(object ak_Other)
        {
            return ak_Other is r_StringKey lr_Key && Equals(lr_Key);
        }

        public override int GetHashCode()
        {
            return Id * 397 ^ Lcid;
        }
    }
}
