/*
 * Wraps a FileSystemInfo as an IFileItem. Getters read the wrapped info, and setters act on disk:
 * they rename or move the entry, change its attributes or times, or resize the file. Each Has...
 * property reports only whether the entry exists. Because the struct holds a reference, every copy
 * shares the same FileSystemInfo and its cached state. The implicit conversion lets a FileInfo or
 * DirectoryInfo be passed wherever an item is expected.
 */
using System;
using System.IO;

namespace Dralevio.Common.FileSystem
{
  /// <summary>
  /// Represents file (or directory) information necessary to implement virtual file system
  /// </summary>
  public struct r_FileSystemItem : IFileItem
  {
    /// <summary>
    /// Every member dereferences this field directly.
    /// </summary>
    internal FileSystemInfo mk_Info;

    /// <summary>
    /// Converts to lazy file info
    /// </summary>
    public static implicit operator r_FileSystemItem(FileSystemInfo ak_Info)
    {
      return new r_FileSystemItem(ak_Info);
    }

    /// <summary>
    /// Converts to lazy file info
    /// </summary>
    public static explicit operator FileSystemInfo(r_FileSystemItem ar_Info)
    {
      return ar_Info.mk_Info;
    }

    public static r_FileSystemItem Create(FileSystemInfo ak_Info) => new r_FileSystemItem(ak_Info);

    public r_FileSystemItem(FileSystemInfo ak_Info)
    {
      mk_Info = ak_Info;
    }

    public bool IsEmpty
    {
      get
      {
        // IsEmpty is just the negation of Exists, so a path that is not there counts as empty.
        return !mk_Info.Exists;
      }
    }

    public bool HasName
    {
      get
      {
        return mk_Info.Exists;
      }
    }

    public string Name
    {
      get
      {
        var ls_Name = mk_Info.Name;
        // The empty string is returned only when Name is the very same string instance as
        // FullName. A distinct string that merely equals FullName is returned as is.
        return ReferenceEquals(ls_Name, mk_Info.FullName) ? string.Empty : ls_Name; //- not found yet, return empty string instead of full path
      }
      set
      {
        // The new name is joined to the current directory, so this renames in place. IsDirectory
        // is false for a missing entry, which sends that case to File.Move.
        var ls_Dir = DirectoryName;
        if (IsDirectory)
        {
          Directory.Move(mk_Info.FullName, Path.Combine(ls_Dir, value));
        }
        else
        {
          File.Move(mk_Info.FullName, Path.Combine(ls_Dir, value));
        }
        // Refresh drops the cached attributes and times so that later reads go back to disk.
        mk_Info.Refresh();
      }
    }

    public bool HasDirectoryName
    {
      get
      {
        return mk_Info.Exists;
      }
    }

    public string DirectoryName
    {
      get
      {
        // Trailing separators are trimmed first, so "D:\a\b\" yields "D:\a" rather than "D:\a\b".
        // For a root such as "C:\", GetDirectoryName returns null and FullName is used instead.
        var ls_Dir = Path.GetDirectoryName(mk_Info.FullName.TrimEnd(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar)); //- remove trailing slash
        return ls_Dir ?? mk_Info.FullName; //- no more dir, we are root
      }
      set
      {
        if (IsDirectory)
        {
          // Moves the entry into the given directory while keeping its current name.
          Directory.Move(mk_Info.FullName, Path.Combine(value, Name));
        }
        else
        {
          File.Move(mk_Info.FullName, Path.Combine(value, Name));
        }
        mk_Info.Refresh();
      }
    }    

    public string FullPath
    {
      get
      {
        return mk_Info.FullName;
      }
    }

    public bool HasAttributes
    {
      get
      {
        return mk_Info.Exists;
      }
    }

    public FileAttributes Attributes
    {
      get
      {
        return mk_Info.Attributes;
      }
      set
      {
        mk_Info.Attributes = value;
      }
    }

    public bool IsDirectory
    {
      get
      {
        // IsDirectory and IsFile are both false for a missing entry, so neither can be used to
        // test for existence alone.
        return mk_Info.Exists && (mk_Info.Attributes & FileAttributes.Directory) != 0;
      }
    }

    public bool IsFile
    {
      get
      {
        return mk_Info.Exists && (mk_Info.Attributes & FileAttributes.Directory) == 0;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        return mk_Info.Exists && (mk_Info.Attributes & FileAttributes.ReadOnly) != 0;
      }
      set
      {
        if (value)
        {
          // The attribute setters read the current flags, change one bit and write the whole set
          // back.
          mk_Info.Attributes |= FileAttributes.ReadOnly;
        }
        else
        {
          mk_Info.Attributes &= ~FileAttributes.ReadOnly;
        }
      }
    }

    public bool IsHidden
    {
      get
      {
        return mk_Info.Exists && (mk_Info.Attributes & FileAttributes.Hidden) != 0;
      }
      set
      {
        if (value)
        {
          mk_Info.Attributes |= FileAttributes.Hidden;
        }
        else
        {
          mk_Info.Attributes &= ~FileAttributes.Hidden;
        }
      }
    }

    public bool IsSystem
    {
      get
      {
        return mk_Info.Exists && (mk_Info.Attributes & FileAttributes.System) != 0;
      }
      set
      {
        if (value)
        {
          mk_Info.Attributes |= FileAttributes.System;
        }
        else
        {
          mk_Info.Attributes &= ~FileAttributes.System;
        }
      }
    }

    public bool HasLastWriteTime
    {
      get
      {
        return mk_Info.Exists;
      }
    }

    public DateTime LastWriteTimeUtc
    {
      get
      {
        return mk_Info.LastWriteTimeUtc;
      }
      set
      {
        mk_Info.LastWriteTimeUtc = value;
      }
    }

    public bool HasCreationTime
    {
      get
      {
        return mk_Info.Exists;
      }
    }

    public DateTime CreationTimeUtc
    {
      get
      {
        return mk_Info.CreationTimeUtc;
      }
      set
      {
        mk_Info.CreationTimeUtc = value;
      }
    }

    public bool HasLastAccessTime
    {
      get
      {
        return mk_Info.Exists;
      }
    }

    public DateTime LastAccessTimeUtc
    {
      get
      {
        return mk_Info.LastAccessTimeUtc;
      }
      set
      {
        mk_Info.LastAccessTimeUtc = value;
      }
    }

    public bool HasLength
    {
      get
      {
        // A length is offered only for existing files, never for directories.
        return IsFile;
      }
    }

    public Int64 Length
    {
      get
      {
        // Only a FileInfo has a length, so a wrapped DirectoryInfo throws here whether or not it
        // exists.
        var lk_FileInfo = mk_Info as FileInfo;
        if (lk_FileInfo == null)
        {
          throw new InvalidOperationException("Retrieving directory length is not supported");
        }
        return lk_FileInfo.Length;
      }
      set
      {
        if (!IsFile)
        {
          throw new InvalidOperationException("Setting directory length is not supported");
        }
        // FileMode.Open keeps the existing content, and SetLength then makes the file end up
        // exactly value bytes long, keeping content up to that length.
        using (var lk_FileStream = new FileStream(mk_Info.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
          lk_FileStream.SetLength(value);
        }
      }
    }

    public override string ToString()
    {
      return FullPath;
    }
  }
}
