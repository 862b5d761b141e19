/*
 * A store of numbered backups with a settable Capacity. Data is read by id as a stream, into a
 * stream or as bytes, and written from a stream or a byte array.
 */
using System.IO;

using Dralevio.Common;

namespace Dralevio.Common
{
  public interface IBackupSource
  {
    int Capacity { get; set; }

    bool Exists(int backupId);
    
    void Backup();
    void Restore(int backupId);

    Stream OpenRead(int id);

    void Read(int id, Stream destination);

    byte[] Read(int id);

    Stream OpenWrite();

    void Write(Stream source);

    void Write(byte[] source);
  }
}
