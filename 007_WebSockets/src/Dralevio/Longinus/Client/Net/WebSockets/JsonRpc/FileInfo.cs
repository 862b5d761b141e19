/*
 * JSON shape of one file's details: name, directory, size, optional version, and creation and
 * modification times as ISO 8601 text. FromFileInfo copies these from an IFileInfo, which must not
 * be null. It takes the UTC times and turns the version into its string form, or null when there
 * is none. The class shares its name with System.IO.FileInfo, but it is a separate type in this
 * namespace.
 */
using System;
using Newtonsoft.Json;
using Dralevio.Common.FileSystem;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  internal class FileInfo
  {
    public FileInfo() { }

    #region Public properties

    [JsonProperty( PropertyName = "version" )]
    public string? Version { get; set; }

    [JsonProperty( PropertyName = "name" )]
    public string Name { get; set; }

    [JsonProperty( PropertyName = "directory" )]
    public string Directory { get; set; }

    [JsonProperty( PropertyName = "size" )]
    public long Size { get; set; }

    [JsonProperty( PropertyName = "modified" ), JsonConverter( typeof( Newtonsoft.Json.Converters.IsoDateTimeConverter ) )]
    public DateTimeOffset Modified { get; set; }

    [JsonProperty( PropertyName = "created" ), JsonConverter( typeof( Newtonsoft.Json.Converters.IsoDateTimeConverter ) )]
    public DateTimeOffset Created { get; set; }

    #endregion

    internal static FileInfo FromFileInfo( IFileInfo fi )
    {
      Microsoft.Requires.NotNull(fi, nameof(fi));
      return new FileInfo{
        Directory = fi.DirectoryName,
        Name = fi.Name,
        Created = fi.CreationTimeUtc,
        Modified = fi.LastWriteTimeUtc,
        Size = fi.Length,
        Version = fi.Version != null ? fi.Version.ToString() : null,
      };
    }
  }
}
