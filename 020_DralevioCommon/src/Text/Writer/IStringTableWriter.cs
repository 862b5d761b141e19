using System.Collections.Generic;

namespace Dralevio.Common.Text.Writer
{
    /// <summary>Edits a string table's store: strings and their translations.</summary>
    public interface IStringTableWriter
    {
        void DeleteTranslation(int stringId, int lcid);
        bool Exists(int stringId);
        int GetNextFreeId(int id);
        int GetMaxId();
        StringInfo GetString(int stringId, int lcid);
        int GetStringCount(int maxStringId);
        IEnumerable<StringTranslationInfo> GetNotTranslatedStringTablePaged(int lcid, int fallbackLcid, int skip, int take, out int count);
        IEnumerable<StringTranslationInfo> GetStringTablePaged(int lcid, int fallbackLcid, string searchString, bool searchInDescription, int skip, int take, out int count);
        void CreateString(StringInfo info);
        void UpdateString(StringInfo info);
    }
}
