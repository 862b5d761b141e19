/*
 * Finds the program registered to open a file's type by querying the Windows shell association for
 * its extension through ShlwApi. It returns an empty string when there is no association, or when
 * the handler is only the Open With dialog or rundll32.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using GarmeVan.Modules.Contracts.FileSystem;
using Vanara.PInvoke;
using static Vanara.PInvoke.ShlwApi;

namespace GarmeVan.Modules.FileSystem
{
    public class File : IFile, IDisposable
    {
        private readonly object _lock = new object();

        public File()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Calls the API twice. The first call passes no buffer, so the API writes the needed
        /// length, terminator included, into length; the second fills a buffer of that size. A
        /// failure of either call gives null.
        /// </summary>
        private static string AssociationQueryStr(ASSOCSTR str, string extension)
        {
            uint length = 0;
            HRESULT hr = AssocQueryString(ASSOCF.ASSOCF_NONE, str, extension, null, null, ref length);

            if (hr.Failed)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder((int)length);
            hr = AssocQueryString(ASSOCF.ASSOCF_NONE, str, extension, null, sb, ref length);
            return hr != 0 ? null : sb.ToString();
        }

        public string GetAssociatedExecutable(string filePath)
        {
            var executable = AssociationQueryStr(ASSOCSTR.ASSOCSTR_EXECUTABLE, Path.GetExtension(filePath));
            if (!string.IsNullOrEmpty(executable))
            {
                // Lowercased checks: a path containing openwith.exe or ending in \rundll32.exe
                // counts as no real program, so C:\Windows\System32\rundll32.exe yields an empty
                // string.
                if (executable.ToLowerInvariant().Contains("openwith.exe") || executable.ToLowerInvariant().EndsWith("\\rundll32.exe"))
                {
                    return string.Empty;
                }
            }
            // Callers never get null; a failed query also becomes an empty string.
            return executable ?? string.Empty;
        }
    }
}
