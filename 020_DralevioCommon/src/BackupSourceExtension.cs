/*
 * Thin overloads of IBackupSource's Read and OpenRead that always pass 0 as the first argument, so
 * callers can leave it out.
 */
using System.IO;
using System.Runtime.CompilerServices;
using Dralevio.Common;

namespace Dralevio.Common
{
  public static class BackupSourceExtension
  {
    public static byte[] Read(this IBackupSource source)
        => source.Read(0);

    public static void Read(this IBackupSource source, Stream destination)
        => source.Read(0, destination);

    public static Stream OpenRead(this IBackupSource source)
        => source.OpenRead(0);
  }
}
