namespace GarmeVan.Remote.Client;

/// <summary>
/// Defines the methods and properties exposed by a class that wraps access to the local registry.
/// </summary>
public interface ILocalSettings
{
  #region Methods (4)

  string ReadString(string path, string name);
  void WriteBinary(string path, string name, byte[] value);
  byte[] ReadBinary(string path, string name);

  void WriteDword(string path, string name, uint value);

  #endregion Methods
}
