/*
 * Opens content by path. A string containing "://" is fetched with an HTTP GET, and anything else
 * is opened as a local file for reading while still letting others read and write it. The
 * synchronous entry points block on the same HTTP routine, and the caller owns every returned
 * stream.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace GarmeVan.Common
{
    public static class VirtualFileSystem
    {
        public static string GetContent(string sourcePath)
        {
            using (var sourceStream = GetStream(sourcePath))
            using (var reader = new StreamReader(sourceStream))
            {
                return reader.ReadToEnd();
            }
        }

        public static Stream GetStream(string sourcePath)
        {
            if (!sourcePath.Contains("://"))
                return new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            return GetHttpStreamAsync(sourcePath).GetAwaiter().GetResult();
        }

        public static Task<Stream> GetStreamAsync(string sourcePath)
        {
            // A missing file throws here directly rather than through the returned task.
            if (!sourcePath.Contains("://"))
                return Task.FromResult<Stream>(new FileStream(sourcePath, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite));

            return GetHttpStreamAsync(sourcePath);
        }

        private static async Task<Stream> GetHttpStreamAsync(string uri)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri).ConfigureAwait(false);
                // A non-success status raises HttpRequestException before any body is read.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }
        }
    }
}
