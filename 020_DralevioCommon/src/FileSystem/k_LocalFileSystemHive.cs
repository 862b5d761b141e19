/*
 * Confines a virtual file tree to one physical root folder. Virtual paths may be relative, may
 * start with the separator, or may already carry the root. Each is joined onto the root and then
 * resolved with Path.GetFullPath, so ".." segments are caught before a path is returned.
 * Drive-qualified input such as "C:x" is refused with UnauthorizedAccessException instead of being
 * mapped. GetMappedPath goes the other way and strips the root prefix from a physical path.
 */
using System;
using System.IO;

namespace Dralevio.Common.FileSystem
{
  /// <summary>
  /// Maps a local file system through a given root directory.
  /// </summary>
  /// <threadsafety static="true" />
  public class k_LocalFileSystemHive : k_LocalFileSystem
  {
    /// <summary>
    /// Stored without a trailing separator because every join below inserts its own separator, and
    /// a trailing one would double it.
    /// </summary>
    private readonly string ms_RootDirectory;

    /// <summary>
    /// Maps a virtual local file system to a physical root directory
    /// </summary>
    public k_LocalFileSystemHive(string as_RootDirectory, k_LocalFilePropertyProvider propertyProvider) : base(propertyProvider)
    {
      if (string.IsNullOrEmpty(as_RootDirectory))
      {
        throw new ArgumentNullException(nameof(as_RootDirectory));
      }
      // The root is only trimmed here and may not exist yet; only the other constructor can create
      // it.
      ms_RootDirectory = ((IFileSystem)this).RemoveTrailingSeparator(as_RootDirectory); 
    }

    /// <summary>
    /// Maps a virtual local file system to a physical root directory
    /// </summary>
    public k_LocalFileSystemHive(string as_RootDirectory, bool ab_CheckDirectory, k_LocalFilePropertyProvider propertyProvider) : base(propertyProvider)
    {
      if (string.IsNullOrEmpty(as_RootDirectory))
      {
        throw new ArgumentNullException(nameof(as_RootDirectory));
      }
      ms_RootDirectory = ((IFileSystem)this).RemoveTrailingSeparator(as_RootDirectory);
      // With ab_CheckDirectory true, a missing root folder is created once, at construction; with
      // false, nothing on disk is checked.
      if (ab_CheckDirectory && !Directory.Exists(ms_RootDirectory))
      {
        Directory.CreateDirectory(ms_RootDirectory);
      }
    }    

    /// <summary>
    /// Returns true if the virtual path is absolute, false if relative.
    /// </summary>
    public override bool IsPathAbsolute(string as_Path)
    {
      if (as_Path == null)
      {
        throw new ArgumentNullException(nameof(as_Path));
      }
      if (as_Path.Length == 0)
      {
        return false;
      }
      // A second character equal to the volume separator (as in "C:") marks a drive-qualified
      // path, which is refused rather than reported as relative.
      if (as_Path.Length >= 2 && as_Path[1] == Path.VolumeSeparatorChar)
      {
        throw new UnauthorizedAccessException("Access to requested path '" + as_Path + "' is denied");
      }      
      // Only a leading separator makes a path absolute, so "a/b" is relative and "/a/b" is
      // absolute.
      return as_Path[0] == DirectorySeparatorChar;  //- first char is slash, considered absolute
    }  

    /// <summary>
    /// Returns the physical path in the file system given a virtual path of this file system
    /// </summary>
    public override string GetPhysicalPath(string as_Path)
    {
      if (as_Path == null)
      {
        throw new ArgumentNullException(nameof(as_Path));
      }
      Int32 li_Length = as_Path.Length;
      if (li_Length == 0)
      {
        return ms_RootDirectory;
      }
      // A path that already starts with the root plus a separator is treated as physical and only
      // verified; with root "D:\data", the path "D:\data\x" comes back unchanged. Case is ignored
      // in the comparison.
      if (as_Path.StartsWith(ms_RootDirectory + DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
      {
        return EnsureWithinRoot(as_Path, as_Path);
      }
      // This check runs after the root-prefix test, so drive paths under the root pass while any
      // other drive-qualified path is refused.
      if (li_Length >= 2 && as_Path[1] == Path.VolumeSeparatorChar)
      {
        throw new UnauthorizedAccessException("Access to requested path '" + as_Path + "' is denied");
      }
      if (as_Path[0] != DirectorySeparatorChar)
      { //- relative path
        // A relative "a\b" becomes root + separator + "a\b" before it is verified.
        return EnsureWithinRoot(ms_RootDirectory + DirectorySeparatorChar + as_Path, as_Path);
      }
      if (as_Path.Length == 1)
      { //- single '/'
        // A lone separator maps to the root itself, as an empty path does.
        return ms_RootDirectory;
      }
      //- add the app relative path to the root directory, this way we
      //- will accept absolute links
      return EnsureWithinRoot(ms_RootDirectory + as_Path, as_Path);
    }

    /// <summary>
    /// Verifies that the resolved physical path lies within the root directory
    /// </summary>
    private string EnsureWithinRoot(string as_PhysPath, string as_Path)
    {
      // Both sides go through GetFullPath, which collapses "." and "..". Trailing separators are
      // trimmed so that "root" and "root\" compare equal. For example, with root "D:\data", the
      // path "\..\etc" joins to "D:\data\..\etc" and resolves to "D:\etc", which fails both tests
      // and throws.
      string ls_Root = Path.GetFullPath(ms_RootDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      string ls_Full = Path.GetFullPath(as_PhysPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      // The separator is appended to the root before StartsWith so that a sibling such as
      // "D:\database" does not pass as being inside "D:\data".
      if (!ls_Full.Equals(ls_Root, StringComparison.OrdinalIgnoreCase)
        && !ls_Full.StartsWith(ls_Root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
      {
        throw new UnauthorizedAccessException("Access to requested path '" + as_Path + "' is denied");
      }
      // The joined path is returned as built, not its GetFullPath form.
      return as_PhysPath;
    }

    /// <summary>
    /// Gets the virtual path in this file system given a physical path in this file system.
    /// </summary>
    public override string GetMappedPath(string as_PhysPath)
    {
      if (as_PhysPath == null)
      {
        throw new ArgumentNullException("as_Path");
      }
      // The root is compared as a case-insensitive prefix. The result is the remainder after it:
      // "D:\data\a.txt" gives "\a.txt", and the root alone gives an empty string.
      if (as_PhysPath.Length < ms_RootDirectory.Length
        || !as_PhysPath.Substring(0, ms_RootDirectory.Length).Equals(ms_RootDirectory, StringComparison.OrdinalIgnoreCase)
        || (as_PhysPath.Length > ms_RootDirectory.Length
          && as_PhysPath[ms_RootDirectory.Length] != DirectorySeparatorChar
          && as_PhysPath[ms_RootDirectory.Length] != Path.DirectorySeparatorChar
          && as_PhysPath[ms_RootDirectory.Length] != Path.AltDirectorySeparatorChar))
      {
        throw new UnauthorizedAccessException("Access to requested physical path '" + as_PhysPath + "' is denied");
      }
      return as_PhysPath.Substring(ms_RootDirectory.Length);
    }
  }
}
