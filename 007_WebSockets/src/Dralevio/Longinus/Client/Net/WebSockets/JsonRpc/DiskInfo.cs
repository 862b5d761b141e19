/*
 * Describes one disk for JSON-RPC: root path, drive type, label, serial, file-system name, flags
 * and total and free sizes in bytes. DriveType is the System.IO enum, which Newtonsoft writes as
 * its number by default. The setters are internal, so only this assembly fills the values.
 */
using System.IO;
using Newtonsoft.Json;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  internal class DiskInfo
  {
    public DiskInfo() { }

    [JsonProperty(PropertyName = "rootPath")]
    public string RootPath { get; internal set; }

    [JsonProperty(PropertyName = "driveType")]
    public DriveType DriveType { get; internal set; }

    [JsonProperty(PropertyName = "label")]
    public string Label { get; internal set; }

    [JsonProperty(PropertyName = "serial")]
    public uint Serial { get; internal set; }

    [JsonProperty(PropertyName = "fsName")]
    public string FsName { get; internal set; }
    
    [JsonProperty(PropertyName = "flags")]
    public uint Flags { get; internal set; }

    [JsonProperty(PropertyName = "totalSize")]
    public long TotalSize { get; internal set; }

    [JsonProperty(PropertyName = "availableFreeSpace")]
    public long AvailableFreeSpace { get; internal set; }
  }
}
