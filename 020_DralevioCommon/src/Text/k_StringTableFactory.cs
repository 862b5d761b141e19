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
      var ak_StringTable = new k_StringTable();
      IStringLoader ak_StringLoader = null;

      if (as_InputUri.StartsWith("file://")) {
        ak_StringLoader = new k_XmlStringLoader(as_InputUri.Substring(7, as_InputUri.Length - 7));
      }

      if (ak_StringLoader == null) {
        return null;
      }

      ak_StringTable.AddLoader(ak_StringLoader);

      return ak_StringTable;
    }
  }
}
