using System;

namespace Dralevio.Common.Text {
  /// <summary>
  /// Serves as a factory for string table implementations of <see cref="IStringTable"/> interfaces.
  /// </summary>
  class k_StringTableFactory : IStringTableFactory {
    /// <summary>
    /// Returns an instance of <see cref="IStringTable"/>.
    /// </summary>
    public IStringTable Create() {
      return new k_StringTable();
    }

    /// <summary>
    /// Returns an instance of <see cref="IStringTable"/> as configured based on the input parameter
    /// as described in <see cref="IStringTableFactory"/>.
    /// </summary>
    public IStringTable Create(string as_InputUri) {
      var lk_StringTable = new k_StringTable();
      IStringLoader lk_StringLoader = null;

      if (as_InputUri.StartsWith("file://")) {
        lk_StringLoader = new k_XmlStringLoader(as_InputUri.Substring(7, as_InputUri.Length - 7));
      }

      if (lk_StringLoader == null) {
        return null;
      }

      lk_StringTable.AddLoader(lk_StringLoader);

      return lk_StringTable;
    }
  }
}
