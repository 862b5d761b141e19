/*
 * Adapts the local disk to the IFileSystem interface by turning logical paths into physical ones
 * and passing every physical operation to the k_LocalFilePropertyProvider given to the
 * constructor. Path helpers split and join strings on the platform directory separator. Property
 * loading fills DirectoryName and Name from the path and leaves the other standard properties to
 * the provider. Any extended providers registered through ExtendedPropertyProviders are then
 * called in turn. Searches, recursive copy/move and recursive delete walk the provider's child
 * items depth-first. The recursive copy/move and delete let optional callbacks run before and
 * after each item, or on its error, and decide whether the walk goes on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Dralevio.Common.FileSystem
{
  /// <summary>
  /// IFileSystem over the local disk. Each public call maps its path with GetPhysicalPath and hands
  /// the work to mk_Provider, so subclasses that override GetPhysicalPath/GetMappedPath change
  /// where every operation lands.
  /// </summary>
  public class k_LocalFileSystem : IFileSystem
  {
    /// <summary>
    /// Platform separator used by every split, join and recursive path build in this class, so
    /// paths passed in must use it.
    /// </summary>
    public static readonly char DirectorySeparatorChar = Path.DirectorySeparatorChar;
    /// <summary>
    /// All bits set; Exists treats an attributes value equal to this as "does not exist".
    /// </summary>
    public const FileAttributes NonExistingAttributes = (FileAttributes)(-1);
    /// <summary>
    /// The same three flags are written out inline wherever attributes are carried to a copied or
    /// moved directory.
    /// </summary>
    public const FileAttributes CopiableAttributes = FileAttributes.Hidden | FileAttributes.ReadOnly | FileAttributes.System;
    public const FileAttributes ReadOnlyHiddenMask = FileAttributes.Hidden | FileAttributes.ReadOnly;
    public const FileAttributes CurrentDirectoryAddOnMask = (FileAttributes)0x00010000;
    public const FileAttributes ParentDirectoryAddOnMask = FileAttributes.NoScrubData;
    /// <summary>
    /// Extra kind bit outside the normal attribute bits; _SearchChildren adds it to every
    /// non-directory item, so filters can select files by it.
    /// </summary>
    public const FileAttributes FilesOnlyMask = (FileAttributes)0x00040000;
    public const FileAttributes DirectoriesOnlyMask = FileAttributes.Directory;
    /// <summary>
    /// Passing this as the attribute filter selects both kinds: directories by the Directory bit
    /// and files by FilesOnlyMask.
    /// </summary>
    public const FileAttributes DirectoriesAndFilesMask = FilesOnlyMask | FileAttributes.Directory;
    /// <summary>
    /// Includes the Directory bit (0x10); SearchChildren checks it to see whether the caller asked
    /// for any directory kind.
    /// </summary>
    internal const FileAttributes AllDirectoriesOnlyMask = (FileAttributes)0x00030010;
    /// <summary>
    /// Union of all kind bits, including FilesOnlyMask and the Directory bit; _SearchChildren uses
    /// it to split a filter into its kind part and its attribute part.
    /// </summary>
    internal const FileAttributes AllDirectoriesAndFilesMask = (FileAttributes)(0x00070000 | 0x00030010);
    /// <summary>
    /// Complement of AllDirectoriesAndFilesMask, so it keeps ordinary attribute bits such as
    /// ReadOnly, Hidden, System and Normal and drops the kind bits.
    /// </summary>
    private const FileAttributes AttributesOnlyMask = ~AllDirectoriesAndFilesMask;
    /// <summary>
    /// Performs every physical read, write, enumeration and delete; never null, because the
    /// constructor rejects null.
    /// </summary>
    protected readonly k_LocalFilePropertyProvider mk_Provider;
    /// <summary>
    /// Stays null until ExtendedPropertyProviders is first read, and every load/save path checks
    /// for null before using it, so extended properties are skipped until then.
    /// </summary>
    protected ICollection<IFilePropertyProvider> mk_ExtendedProviders = null;

    public k_LocalFileSystem(k_LocalFilePropertyProvider ak_Provider)
    {
      // Rejecting null here means no later method needs to check mk_Provider.
      if (ak_Provider == null) {
        throw new ArgumentNullException(nameof(ak_Provider));
      }

      mk_Provider = ak_Provider;
    }

    /// <summary>
    /// Matches an item's Name against a DOS-style wildcard pattern; SearchChildren uses it when the
    /// name filter cannot be handed to the provider's enumeration.
    /// </summary>
    protected class k_NameFilter
    {
      protected readonly Regex mk_RegEx;

      public k_NameFilter(string as_NameFilter)
      {
        // Regex.Escape turns '*' into "\*" and '?' into "\?", and only those are turned back into
        // wildcards; e.g. "*.tx?" becomes ".*\.tx." and all other characters stay literal.
        string ls_RegExPattern = Regex.Escape(as_NameFilter).Replace(
          @"\*", ".*").Replace(@"\?", ".");

        // Anchored with ^ and $ so the whole name must match; IgnoreCase gives case-insensitive
        // matching, and Singleline lets '.' match any character.
        mk_RegEx = new Regex("^" + ls_RegExPattern + "$",
          RegexOptions.Singleline | RegexOptions.IgnoreCase);
      }

      /// <summary>
      /// Needs Name set on the info; _SearchChildren fills it only when the requested properties
      /// include a bit of NameTypeContentTypeMask.
      /// </summary>
      public bool IsMatch(IFileInfo ak_FileInfo)
      {
        return mk_RegEx.IsMatch(ak_FileInfo.Name);
      }
    }

    /// <summary>
    /// Combines the wildcard name match with a caller's predicate; the predicate runs only when the
    /// name matches.
    /// </summary>
    protected class k_CombyNameFilter : k_NameFilter
    {
      private readonly Predicate<IFileInfo> mk_CustomFilter;
      public k_CombyNameFilter(string as_NameFilter, Predicate<IFileInfo> ak_CustomFilter) : base(as_NameFilter)
      {
        if (ak_CustomFilter is null)
        {
          throw new ArgumentNullException(nameof(ak_CustomFilter));
        }

        mk_CustomFilter = ak_CustomFilter;
      }

      /// <summary>
      /// Declared with new, so the combined test applies only when called through a
      /// k_CombyNameFilter reference, as SearchChildren does when it builds the delegate from the
      /// constructed object.
      /// </summary>
      public new bool IsMatch(IFileInfo ak_FileInfo)
      {
        return mk_RegEx.IsMatch(ak_FileInfo.Name) && mk_CustomFilter(ak_FileInfo);
      }
    }

    /// <summary>
    /// Fills ak_FileInfo with the properties requested in ar_FileProperties. DirectoryName and Name
    /// come from splitting the logical as_Path, the remaining standard properties from the provider
    /// at as_PhysPath, and extended values from each registered extended provider.
    /// </summary>
    private void _Load(IFileInfo ak_FileInfo, string as_Path, string as_PhysPath, r_FilePropertiesEx ar_FileProperties)
    {
      e_FilePropertyMask le_NotLoadedStandardProperties = ar_FileProperties.StandardMask;
      // Path-related bits are worked out from the string alone, so the provider is never asked for
      // them.
      if ((le_NotLoadedStandardProperties & e_FilePropertyMask.PathTypeContentTypeMask) != 0) {
        SplitPath(as_Path, out string ls_DirectoryName, out string ls_Name);
        if ((le_NotLoadedStandardProperties & e_FilePropertyMask.DirectoryName) != 0) {
          ak_FileInfo.DirectoryName = ls_DirectoryName;
        }
        if ((le_NotLoadedStandardProperties & e_FilePropertyMask.NameTypeContentTypeMask) != 0) {
          ak_FileInfo.Name = ls_Name;
        }
        // Keeps only the non-path bits, so a request for just DirectoryName and Name ends here
        // without any provider call.
        le_NotLoadedStandardProperties &= e_FilePropertyMask.Checksum | e_FilePropertyMask.Architecture | e_FilePropertyMask.VersionInfoMask | e_FilePropertyMask.FileSystemAttributesMask | e_FilePropertyMask.ExtendedMask;
      }

      if (le_NotLoadedStandardProperties != 0) {
        mk_Provider.Load(ak_FileInfo, as_PhysPath, le_NotLoadedStandardProperties);
      }

      // Each extended provider receives the same ExtendedValues and may fill whichever of them it
      // handles.
      if (mk_ExtendedProviders != null && ar_FileProperties.HasExtendedValues) {
        foreach (IFilePropertyProvider lk_Provider in mk_ExtendedProviders) {
          lk_Provider.Load(ak_FileInfo, as_PhysPath, ar_FileProperties.ExtendedValues);
        }
      }
    }

    /// <summary>
    /// Unlike _Load, this passes the standard mask on without removing path bits; callers such as
    /// Update and Create remove those bits before calling.
    /// </summary>
    private void _Save(IFileInfo ak_FileInfo, string as_Path, string as_PhysPath, r_FilePropertiesEx ar_FileProperties)
    {
      e_FilePropertyMask le_NotSavedStandardProperties = ar_FileProperties.StandardMask;
      if (le_NotSavedStandardProperties != 0) {
        mk_Provider.Save(ak_FileInfo, as_PhysPath, le_NotSavedStandardProperties);
      }

      if (mk_ExtendedProviders != null && ar_FileProperties.HasExtendedValues) {
        foreach (IFilePropertyProvider lk_Provider in mk_ExtendedProviders) {
          lk_Provider.Save(ak_FileInfo, as_PhysPath, ar_FileProperties.ExtendedValues);
        }
      }
    }

    /// <summary>
    /// Lazily walks the children of ak_ParentPhysItem, yielding an info for each item whose kind
    /// and attributes fit ae_AttributeFilter and that passes ak_CustomFilter. With ab_Recursively
    /// it descends depth-first, so a directory's own entry comes before its contents.
    /// </summary>
    private IEnumerable<IFileInfo> _SearchChildren(string as_ParentPath, IFileItem ak_ParentPhysItem, r_FilePropertiesEx ar_FileProperties,
      bool ab_Recursively, string as_NameFilter, FileAttributes ae_AttributeFilter, Predicate<IFileInfo> ak_CustomFilter)
    {
      // The filter is split in two: the kind part (files, directories) and the attribute part
      // (Hidden, ReadOnly, Normal and so on).
      FileAttributes le_DirectoryFileFlags = ae_AttributeFilter & AllDirectoriesAndFilesMask;
      FileAttributes le_AdditionalFlags = ae_AttributeFilter & AttributesOnlyMask;

      foreach (IFileItem lk_ChildPhysItem in mk_Provider.GetChildren(ak_ParentPhysItem, as_NameFilter)) {
        FileAttributes le_Attributes = lk_ChildPhysItem.Attributes;
        // Files get FilesOnlyMask so the kind test below can match them; a directory with no
        // attribute bits other than its kind bits gets Normal, so a filter that contains Normal
        // can still select it.
        if ((le_Attributes & FileAttributes.Directory) == 0) {
          le_Attributes |= FilesOnlyMask;
        }
        else if ((le_Attributes & AttributesOnlyMask) == 0) {
          le_Attributes |= FileAttributes.Normal;
        }

        // Two tests must both hold. The item needs at least one attribute bit that is also in the
        // filter. Its kind bits must also be a subset of the filter's kind bits. E.g. kind filter
        // FilesOnlyMask and a directory item: (Directory | FilesOnlyMask) != FilesOnlyMask, so it
        // is skipped.
        if ((le_Attributes & le_AdditionalFlags) != 0 && (((int)le_Attributes & (int)AllDirectoriesAndFilesMask) | (int)le_DirectoryFileFlags) == (int)le_DirectoryFileFlags) {
          IFileInfo lk_FileInfo = new k_FileInfo();
          if (ar_FileProperties.ContainsMask(e_FilePropertyMask.DirectoryName)) {
            lk_FileInfo.DirectoryName = as_ParentPath;
          }
          if (ar_FileProperties.ContainsMask(e_FilePropertyMask.NameTypeContentTypeMask)) {
            lk_FileInfo.Name = lk_ChildPhysItem.Name;
          }
          // Path bits are cut from the mask because DirectoryName and Name were just set from the
          // parent path and the enumerated item.
          mk_Provider.Load(lk_FileInfo, lk_ChildPhysItem, (e_FilePropertyMask)(ar_FileProperties & (e_FilePropertyMask.Checksum | e_FilePropertyMask.Architecture | e_FilePropertyMask.VersionInfoMask | e_FilePropertyMask.FileSystemAttributesMask | e_FilePropertyMask.ExtendedMask)));
          if (mk_ExtendedProviders != null && ar_FileProperties.HasExtendedValues) {
            foreach (IFilePropertyProvider lk_Provider in mk_ExtendedProviders) {
              lk_Provider.Load(lk_FileInfo, lk_ChildPhysItem.FullPath, ar_FileProperties.ExtendedValues);
            }
          }
          // The predicate runs after all requested properties are loaded, so it can test any of
          // them; rejected items have still cost a full load.
          if (ak_CustomFilter is null || ak_CustomFilter(lk_FileInfo)) {
            yield return lk_FileInfo;
          }
        }

        // Recursion depends only on the Directory bit, so a directory that failed the filters or
        // the predicate is still descended into.
        if (ab_Recursively && ((le_Attributes & FileAttributes.Directory) != 0)) {
          foreach (IFileInfo lk_SubFileInfo in _SearchChildren(as_ParentPath + DirectorySeparatorChar + lk_ChildPhysItem.Name, lk_ChildPhysItem,
            ar_FileProperties, true, as_NameFilter, ae_AttributeFilter, ak_CustomFilter)) {
            yield return lk_SubFileInfo;
          }
        }
      }
    }

    /// <summary>
    /// Recursively copies the children of ak_SrcPhysItem under as_DestPhysPath, but only items
    /// whose full physical path is in allowedToCopyPaths. Anything that appears in the source after
    /// that list was built is therefore left out.
    /// </summary>
    private void _CopyDirectoryContent(IFileItem ak_SrcPhysItem, string as_DestPhysPath, IEnumerable<string> allowedToCopyPaths)
    {
      foreach (IFileItem lk_ChildSrcPhysItem in mk_Provider.GetChildren(ak_SrcPhysItem, "*")) {
        // allowedToCopyPaths is searched linearly for every child, so the cost grows with the
        // number of children times the size of the list.
        if (allowedToCopyPaths.Contains(lk_ChildSrcPhysItem.FullPath))
        {
          // The destination child path is built from the physical destination and the source
          // child's name.
          string ls_ChildDestPhysPath = as_DestPhysPath + DirectorySeparatorChar + lk_ChildSrcPhysItem.Name;
          if (lk_ChildSrcPhysItem.IsDirectory) {
            mk_Provider.CreateDirectory(ls_ChildDestPhysPath);
            _CopyDirectoryContent(lk_ChildSrcPhysItem, ls_ChildDestPhysPath, allowedToCopyPaths);
            // Hidden, ReadOnly and System are applied only after the directory's contents are
            // copied; when none is set, the new directory keeps the attributes it was created
            // with.
            if ((lk_ChildSrcPhysItem.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly | FileAttributes.System)) != 0) {
              mk_Provider.SaveAttributes(ls_ChildDestPhysPath, lk_ChildSrcPhysItem.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly | FileAttributes.System));
            }
          }
          else {
            // Files always overwrite here; the only overwrite check is the one CopyDirectory makes
            // on the top-level destination.
            mk_Provider.CopyFile(lk_ChildSrcPhysItem.FullPath, ls_ChildDestPhysPath, true);
          }
        }
      }
    }

    /// <summary>
    /// Copies or moves one item and, for a directory, its subtree, depth-first. Returns false as
    /// soon as a callback asks to stop, and each caller up the recursion then returns false at
    /// once, so siblings not yet reached are left untouched.
    /// </summary>
    private bool _TryCopyMoveFileSystemInfo(IFileItem ak_SrcPhysItem, string as_SrcPath, string as_DestPhysPath, string as_DestPath, bool ab_Move,
      BinaryOpCondition ak_PreContinue, BinaryOpCondition ak_PostContinue, BinaryOpErrorCondition ak_ErrorContinue, object ak_Parameter)
    {
      try {
        // A false from the pre-callback skips this item entirely and stops the whole walk.
        if (ak_PreContinue != null && !ak_PreContinue(this, as_SrcPath, as_DestPath, ak_SrcPhysItem, ak_Parameter)) {
          return false;
        }

        // The destination directory is created before its children are processed, so each child
        // has a place to go.
        if (ak_SrcPhysItem.IsDirectory) {
          mk_Provider.CreateDirectory(as_DestPhysPath);
          foreach (IFileItem lk_SrcSubPhysItem in mk_Provider.GetChildren(ak_SrcPhysItem, "*")) {
            if (!_TryCopyMoveFileSystemInfo(lk_SrcSubPhysItem, as_SrcPath + DirectorySeparatorChar + lk_SrcSubPhysItem.Name,
              as_DestPhysPath + DirectorySeparatorChar + lk_SrcSubPhysItem.Name, as_DestPath + DirectorySeparatorChar + lk_SrcSubPhysItem.Name, ab_Move,
              ak_PreContinue, ak_PostContinue, ak_ErrorContinue, ak_Parameter)) {
              return false;
            }
          }

          // Attributes go onto the destination only after its contents are in place, the same
          // order as in _CopyDirectoryContent.
          if ((ak_SrcPhysItem.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly | FileAttributes.System)) != 0) {
            mk_Provider.SaveAttributes(as_DestPhysPath, ak_SrcPhysItem.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly | FileAttributes.System));
          }

          if (ab_Move && (ak_SrcPhysItem.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly)) != 0) {
            ak_SrcPhysItem.Attributes &= ~(FileAttributes.Hidden | FileAttributes.ReadOnly); // We have to remove the protective attributes manually at moving
            mk_Provider.Save(ak_SrcPhysItem, e_FilePropertyMask.Attributes);
          }

          // On a move every child has already been moved or deleted by the recursive calls, so
          // only the emptied source directory is left to delete.
          if (ab_Move) {
            mk_Provider.Delete(ak_SrcPhysItem);
          }
        }
        else {
          // Files always overwrite, whatever the caller asked; TryCopyMoveDirectory checks the
          // overwrite flag only for the top-level destination.
          if (ab_Move) {
            mk_Provider.MoveFile(ak_SrcPhysItem.FullPath, as_DestPhysPath, true);
          }
          else {
            mk_Provider.CopyFile(ak_SrcPhysItem.FullPath, as_DestPhysPath, true);
          }
        }

        // Runs after the item, and for a directory its whole subtree, is done; returning false
        // stops the remaining siblings.
        if (ak_PostContinue != null && !ak_PostContinue(this, as_SrcPath, as_DestPath, ak_SrcPhysItem, ak_Parameter)) {
          return false;
        }
      }
      catch (Exception lk_Ex) {
        // Exceptions from the callbacks themselves are caught here too. When the error callback
        // returns true, the failed item counts as done and the walk goes on with its siblings,
        // leaving any partial copy or move in place.
        if (ak_ErrorContinue is null || !ak_ErrorContinue(this, as_SrcPath, as_DestPath, ak_SrcPhysItem, lk_Ex, ak_Parameter)) {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Empties a directory depth-first: each child is unprotected, emptied if it is a directory,
    /// then deleted, so every directory is empty by the time Delete runs on it.
    /// </summary>
    private void _DeleteDirectoryContent(IFileItem ak_PhysItem)
    {
      foreach (IFileItem lk_ChildPhysItem in mk_Provider.GetChildren(ak_PhysItem, "*")) {
        if ((lk_ChildPhysItem.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly)) != 0) { // We have to remove the protective attributes manually
          lk_ChildPhysItem.Attributes &= ~(FileAttributes.Hidden | FileAttributes.ReadOnly);
          mk_Provider.Save(lk_ChildPhysItem, e_FilePropertyMask.Attributes);
        }
        if (lk_ChildPhysItem.IsDirectory) {
          _DeleteDirectoryContent(lk_ChildPhysItem);
        }
        mk_Provider.Delete(lk_ChildPhysItem);
      }
    }

    /// <summary>
    /// Recursive delete with callbacks: pre-callback, unprotect, delete children, delete self,
    /// post-callback. A false from any callback stops the rest of the walk, and the error callback
    /// decides whether a failure is skipped.
    /// </summary>
    private bool _TryDeleteDirectoryInfo(IFileItem ak_PhysItem, string as_Path,
      UnaryOpCondition ak_PreContinue, UnaryOpCondition ak_PostContinue, UnaryOpErrorCondition ak_ErrorContinue, object ak_Parameter)
    {
      try {
        if (ak_PreContinue != null && !ak_PreContinue(this, as_Path, ak_PhysItem, ak_Parameter)) {
          return false;
        }

        if ((ak_PhysItem.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly)) != 0) { // We have to remove the protective attributes manually
          ak_PhysItem.Attributes &= ~(FileAttributes.Hidden | FileAttributes.ReadOnly);
          mk_Provider.Save(ak_PhysItem, e_FilePropertyMask.Attributes);
        }

        // The recursive calls run before this item's own delete, so a directory is empty when
        // deleted; a child that stops the walk leaves its parent in place.
        if (ak_PhysItem.IsDirectory) {
          foreach (IFileItem lk_ChildPhysItem in mk_Provider.GetChildren(ak_PhysItem, "*")) {
            if (!_TryDeleteDirectoryInfo(lk_ChildPhysItem, (as_Path + DirectorySeparatorChar + lk_ChildPhysItem.Name), ak_PreContinue, ak_PostContinue, ak_ErrorContinue, ak_Parameter)) {
              return false;
            }
          }
        }

        mk_Provider.Delete(ak_PhysItem);

        // The post-callback receives an item that no longer exists on disk.
        if (ak_PostContinue != null && !ak_PostContinue(this, as_Path, ak_PhysItem, ak_Parameter)) {
          return false;
        }
      }
      catch (Exception lk_Ex) {
        if (ak_ErrorContinue == null || !ak_ErrorContinue(this, as_Path, ak_PhysItem, lk_Ex, ak_Parameter)) {
          return false;
        }
      }

      return true;
    }

    public char DirectorySeparator {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return DirectorySeparatorChar;
      }
    }

    public FileAttributes FilesOnlyFilter {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return FilesOnlyMask;
      }
    }

    public FileAttributes DirectoriesOnlyFilter {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return DirectoriesOnlyMask;
      }
    }

    public FileAttributes DirectoriesAndFilesFilter {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return DirectoriesAndFilesMask;
      }
    }

    public FileAttributes CurrentDirectoryAddOnFilter {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return CurrentDirectoryAddOnMask;
      }
    }

    public FileAttributes ParentDirectoryAddOnFilter {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        return ParentDirectoryAddOnMask;
      }
    }

    /// <summary>
    /// Created lazily so the load/save paths can skip extended providers cheaply while none are
    /// registered; add providers to the returned collection to take part in all later loads and
    /// saves.
    /// </summary>
    public ICollection<IFilePropertyProvider> ExtendedPropertyProviders {
      get {
        if (mk_ExtendedProviders is null) {
          mk_ExtendedProviders = new LinkedList<IFilePropertyProvider>();
        }
        return mk_ExtendedProviders;
      }
    }

    ///<inheritdoc cref="IFileSystem.GetPhysicalPath(string)"/>
    public virtual string GetPhysicalPath(string as_Path)
    {
      // Absolute paths are used unchanged, so subclasses that map roots must override this.
      if (IsPathAbsolute(as_Path)) {
        return as_Path;
      }

      // Path.GetFullPath resolves a relative path against the process's current directory.
      return Path.GetFullPath(as_Path);
    }

    ///<inheritdoc cref="IFileSystem.GetMappedPath(string)"/>
    public virtual string GetMappedPath(string as_PhysPath)
    {
      // No mapping on the local disk: physical and logical paths are the same string.
      return as_PhysPath;
    }

    ///<inheritdoc cref="IFileSystem.GetDirectoryName(string)"/>
    string IFileSystem.GetDirectoryName(string as_Path)
    {
      return GetDirectoryName(as_Path);
    }

    /// <inheritdoc cref="IFileSystem.GetName(string)"/>
    public string GetName(string as_Path)
    {
      // Returns what follows the last separator; with '\' as separator, "C:\a\b.txt" gives
      // "b.txt", "b.txt" gives itself and "a\" gives an empty string.
      int li_Length = as_Path.Length;
      int li_Index = as_Path.LastIndexOf(DirectorySeparatorChar);
      if (li_Index == -1) {
        return as_Path;
      }
      return as_Path.Substring(li_Index + 1, li_Length - li_Index - 1);
    }

    /// <inheritdoc cref="IFileSystem.SplitPath(string, out string, out string)"/>
    public void SplitPath(string as_Path, out string as_DirectoryName, out string as_Name)
    {
      // E.g. "dir\sub\f.txt" splits into "dir\sub" and "f.txt"; "\x" splits into "" and "x"; with
      // no separator the directory part is empty and the whole path is the name.
      int li_Length = as_Path.Length;
      int li_Index = as_Path.LastIndexOf(DirectorySeparatorChar);
      if (li_Index != -1) {
        as_DirectoryName = as_Path.Substring(0, li_Index);
        as_Name = as_Path.Substring(li_Index + 1, li_Length - li_Index - 1);
      }
      else {
        as_DirectoryName = string.Empty;
        as_Name = as_Path;
      }
    }

    /// <inheritdoc cref="IFileSystem.CombinePath(string, string)"/>
    public string CombinePath(string as_DirectoryName, string as_Name)
    {
      // Null is rejected, but an empty string is allowed for either argument.
      if (as_DirectoryName == null || as_Name == null) {
        throw new ArgumentNullException(as_DirectoryName == null ? nameof(as_DirectoryName) : nameof(as_Name));
      }

      // An absolute name replaces the directory completely, e.g. ("C:\x", "\y") gives "\y".
      if (IsPathAbsolute(as_Name)) {
        return as_Name;
      }

      // A separator is added only when needed: ("C:\", "a") gives "C:\a", ("C:\x", "a") gives
      // "C:\x\a" and ("", "a") gives "a".
      if (as_DirectoryName.Length == 0 || as_DirectoryName[as_DirectoryName.Length - 1] == DirectorySeparatorChar) {
        return as_DirectoryName + as_Name;
      }

      return as_DirectoryName + DirectorySeparatorChar + as_Name;
    }

    ///<inheritdoc cref="IFileSystem.IsPathAbsolute(string)"/>
    public virtual bool IsPathAbsolute(string as_Path)
    {
      if (as_Path is null) {
        throw new ArgumentNullException(nameof(as_Path));
      }
      // A path counts as absolute if it starts with the separator or if its second character is
      // the volume separator, so "\x" and "C:\x" are absolute and "x\y" is not.
      return (as_Path.Length != 0 && as_Path[0] == DirectorySeparatorChar) ||
        (as_Path.Length >= 2 && as_Path[1] == Path.VolumeSeparatorChar);
    }

    ///<inheritdoc cref="IFileSystem.IsPathRoot(string)"/>
    public bool IsPathRoot(string as_Path)
    {
      if (as_Path is null) {
        throw new ArgumentNullException(nameof(as_Path));
      }
      // Only a bare separator, "C:" or "C:\" count as roots; "C:\a" does not.
      return ((as_Path.Length == 1 && as_Path[0] == DirectorySeparatorChar) ||
        ((as_Path.Length == 2 || (as_Path.Length == 3 && as_Path[2] == DirectorySeparatorChar)) && as_Path[1] == Path.VolumeSeparatorChar));
    }

    ///<inheritdoc cref="IFileSystem.GetFullPath(IFileInfo)"/>
    string IFileSystem.GetFullPath(IFileInfo ak_FileInfo)
    {
      return GetFullPath(ak_FileInfo);
    }

    /// <inheritdoc cref="IFileSystem.Exists(string)"/>
    public bool Exists(string as_Path)
    {
      try {
        // Any exception, e.g. from an invalid path, is treated as "does not exist", so this never
        // throws.
        return GetAttributes(as_Path) != k_LocalFileSystem.NonExistingAttributes;
      }
      catch {
        return false;
      }
    }

    /// <inheritdoc cref="IFileSystem.FileExists(string)"/>
    public bool FileExists(string as_FilePath)
    {
      // Goes through TryGetAttributes, so a missing path gives false rather than an exception.
      return TryGetAttributes(as_FilePath, out FileAttributes le_Attributes) && ((le_Attributes & FileAttributes.Directory) == 0);
    }

    /// <inheritdoc cref="IFileSystem.DirectoryExists(string)"/>
    public bool DirectoryExists(string as_DirectoryPath)
    {
      return TryGetAttributes(as_DirectoryPath, out FileAttributes le_Attributes) && ((le_Attributes & FileAttributes.Directory) != 0);
    }

    /// <inheritdoc cref="IFileSystem.TryGetAttributes(string, out FileAttributes)"/>
    public bool TryGetAttributes(string as_Path, out FileAttributes ae_Attributes)
    {
      return mk_Provider.TryLoadAttributes(GetPhysicalPath(as_Path), out ae_Attributes);
    }

    /// <inheritdoc cref="IFileSystem.GetAttributes(string)"/>
    public FileAttributes GetAttributes(string as_Path)
    {
      return mk_Provider.LoadAttributes(GetPhysicalPath(as_Path));
    }

    /// <inheritdoc cref="IFileSystem.SetAttributes(string, FileAttributes)"/>
    public void SetAttributes(string as_Path, FileAttributes ae_FileAttributes)
    {
      mk_Provider.SaveAttributes(GetPhysicalPath(as_Path), ae_FileAttributes);
    }

    /// <inheritdoc cref="IFileSystem.GetFileSize(string)"/>
    public long GetFileSize(string as_Path)
    {
      return mk_Provider.GetFileSize(GetPhysicalPath(as_Path));
    }

    /// <inheritdoc cref="IFileSystem.CalcDirectorySize(string)"/>
    public long CalcDirectorySize(string as_Path)
    {
      return mk_Provider.CalcDirectorySize(GetPhysicalPath(as_Path));
    }

    /// <inheritdoc cref="IFileSystem.Exists(IFileInfo)"/>
    public bool Exists(IFileInfo ak_FileInfo)
    {
      return Exists(GetFullPath(ak_FileInfo));
    }

    /// <inheritdoc cref="IFileSystem.TryGet(string, out IFileInfo)"/>
    public bool TryGet(string as_Path, out IFileInfo ak_FileInfo)
    {
      try {
        // Trailing separators are removed first so "C:\a\" splits into "C:" and "a" rather than
        // giving an empty Name.
        as_Path = ((IFileSystem)this).RemoveTrailingSeparator(as_Path);
        ak_FileInfo = new k_FileInfo();
        // Any failure, from path mapping or from loading, ends in false with a null info.
        _Load(ak_FileInfo, as_Path, GetPhysicalPath(as_Path), r_FilePropertiesEx.SystemProperties);
        return true;
      }
      catch {
        ak_FileInfo = null;
        return false;
      }
    }

    /// <inheritdoc cref="IFileSystem.Get(string)"/>
    public IFileInfo Get(string as_Path)
    {
      // Same as TryGet but lets exceptions from path mapping or the provider reach the caller.
      as_Path = ((IFileSystem)this).RemoveTrailingSeparator(as_Path);
      IFileInfo lk_FileInfo = new k_FileInfo();
      _Load(lk_FileInfo, as_Path, GetPhysicalPath(as_Path), r_FilePropertiesEx.SystemProperties);
      return lk_FileInfo;
    }

    /// <inheritdoc cref="IFileSystem.TryGet(string, IEnumerable{e_FileProperty}, out IFileInfo)"/>
    public bool TryGet(string as_Path, IEnumerable<e_FileProperty> ak_Properties, out IFileInfo ak_FileInfo)
    {
      try {
        as_Path = ((IFileSystem)this).RemoveTrailingSeparator(as_Path);
        ak_FileInfo = new k_FileInfo();
        _Load(ak_FileInfo, as_Path, GetPhysicalPath(as_Path), r_FilePropertiesEx.Convert(ak_Properties));
        return true;
      }
      catch {
        ak_FileInfo = null;
        return false;
      }
    }

    /// <inheritdoc cref="IFileSystem.Get(string, IEnumerable{e_FileProperty})"/>
    public IFileInfo Get(string as_Path, IEnumerable<e_FileProperty> ak_Properties)
    {
      as_Path = ((IFileSystem)this).RemoveTrailingSeparator(as_Path);
      IFileInfo lk_FileInfo = new k_FileInfo();
      _Load(lk_FileInfo, as_Path, GetPhysicalPath(as_Path), r_FilePropertiesEx.Convert(ak_Properties));
      return lk_FileInfo;
    }

    /// <inheritdoc cref="IFileSystem.Refresh(IFileInfo, IEnumerable{e_FileProperty})"/>
    public void Refresh(IFileInfo ak_FileInfo, IEnumerable<e_FileProperty> ak_Properties)
    {
      // The path comes from the info's own DirectoryName and Name; if Name is unset, GetFullPath
      // returns null and IsPathAbsolute throws ArgumentNullException.
      string ls_Path = GetFullPath(ak_FileInfo);
      // Path bits are masked out, so the info's DirectoryName and Name are kept as they are and
      // only the other properties are reloaded.
      _Load(ak_FileInfo, ls_Path, GetPhysicalPath(ls_Path), r_FilePropertiesEx.Convert(ak_Properties)
        & (e_FilePropertyMask.Checksum | e_FilePropertyMask.Architecture | e_FilePropertyMask.VersionInfoMask | e_FilePropertyMask.FileSystemAttributesMask | e_FilePropertyMask.ExtendedMask));
    }

    ///<inheritdoc cref="IFileSystem.Update(IFileInfo, IEnumerable{e_FileProperty})"/>
    public void Update(IFileInfo ak_FileInfo, IEnumerable<e_FileProperty> ak_Properties)
    {
      string ls_Path = GetFullPath(ak_FileInfo);
      // Path bits are masked out, so this never renames or moves the item; it only writes the
      // remaining properties.
      _Save(ak_FileInfo, ls_Path, GetPhysicalPath(ls_Path), r_FilePropertiesEx.Convert(ak_Properties)
        & (e_FilePropertyMask.Checksum | e_FilePropertyMask.Architecture | e_FilePropertyMask.VersionInfoMask | e_FilePropertyMask.FileSystemAttributesMask | e_FilePropertyMask.ExtendedMask));
    }

    /// <inheritdoc cref="IFileSystem.TryGetParent(string, IEnumerable{e_FileProperty}, out IFileInfo)"/>
    public bool TryGetParent(string as_Path, IEnumerable<e_FileProperty> ak_Properties, out IFileInfo ak_ParentFileInfo)
    {
      as_Path = ((IFileSystem)this).RemoveTrailingSeparator(as_Path);
      // The parent is the stripped path up to its last separator, e.g. "C:\a\b\" gives "C:\a".
      return TryGet(k_LocalFileSystem.GetDirectoryName(as_Path), ak_Properties, out ak_ParentFileInfo);
    }

    /// <inheritdoc cref="IFileSystem.GetParent(string, IEnumerable{e_FileProperty})"/>
    public IFileInfo GetParent(string as_Path, IEnumerable<e_FileProperty> ak_Properties)
    {
      as_Path = ((IFileSystem)this).RemoveTrailingSeparator(as_Path);
      return Get(k_LocalFileSystem.GetDirectoryName(as_Path), ak_Properties);
    }

    /// <inheritdoc cref="IFileSystem.GetChildren(string, IEnumerable{e_FileProperty})"/>
    public IEnumerable<IFileInfo> GetChildren(string as_ParentPath, IEnumerable<e_FileProperty> ak_Properties)
    {
      // This is an iterator, so the whole body, including the directory lookup, runs only when
      // enumeration starts, and errors such as a missing directory surface then.
      as_ParentPath = ((IFileSystem)this).RemoveTrailingSeparator(as_ParentPath);
      r_FilePropertiesEx lr_Properties = r_FilePropertiesEx.Convert(ak_Properties);
      // Lists every child non-recursively with "*", with no attribute filtering.
      foreach (IFileItem lk_ChildPhysItem in mk_Provider.GetChildren(mk_Provider.GetDirectory(GetPhysicalPath(as_ParentPath)), "*")) {
        IFileInfo lk_FileInfo = new k_FileInfo();
        if (lr_Properties.ContainsMask(e_FilePropertyMask.DirectoryName)) {
          lk_FileInfo.DirectoryName = as_ParentPath;
        }
        if (lr_Properties.ContainsMask(e_FilePropertyMask.NameTypeContentTypeMask)) {
          lk_FileInfo.Name = lk_ChildPhysItem.Name;
        }
        // Path bits are cut from the mask because DirectoryName and Name were just set from the
        // parent path and the child item.
        mk_Provider.Load(lk_FileInfo, lk_ChildPhysItem, (e_FilePropertyMask)(lr_Properties & (e_FilePropertyMask.Checksum | e_FilePropertyMask.Architecture | e_FilePropertyMask.VersionInfoMask | e_FilePropertyMask.FileSystemAttributesMask | e_FilePropertyMask.ExtendedMask)));
        if (mk_ExtendedProviders != null && lr_Properties.HasExtendedValues) {
          foreach (IFilePropertyProvider lk_Provider in mk_ExtendedProviders) {
            lk_Provider.Load(lk_FileInfo, lk_ChildPhysItem.FullPath, lr_Properties.ExtendedValues);
          }
        }
        yield return lk_FileInfo;
      }
    }

    /// <inheritdoc cref="IFileSystem.GetChildren(string, IEnumerable{e_FileProperty}, bool, bool, bool, bool)"/>
    public IEnumerable<IFileInfo> GetChildren(string as_ParentPath, IEnumerable<e_FileProperty> ak_Properties, bool ab_Recursively,
      bool ab_Directories, bool ab_Files, bool ab_IncludeHidden)
    {
      // Starts from all attribute bits and adds kind bits. With both ab_Directories and ab_Files
      // false, no item's kind bits fit, so nothing is yielded, although recursion still walks the
      // tree.
      FileAttributes le_Filter = AttributesOnlyMask;
      if (!ab_IncludeHidden) {
        le_Filter &= ~(FileAttributes.Hidden | FileAttributes.System);
      }
      if (ab_Directories) {
        le_Filter |= FileAttributes.Directory;
      }
      if (ab_Files) {
        le_Filter |= FilesOnlyMask;
      }
      as_ParentPath = ((IFileSystem)this).RemoveTrailingSeparator(as_ParentPath);
      // Not an iterator itself: the parent directory is looked up now, and only the walk in
      // _SearchChildren is deferred.
      return _SearchChildren(as_ParentPath, mk_Provider.GetDirectory(GetPhysicalPath(as_ParentPath)), r_FilePropertiesEx.Convert(ak_Properties), ab_Recursively, "*", le_Filter, null);
    }

    /// <inheritdoc cref="IFileSystem.SearchChildren(string, IEnumerable{e_FileProperty}, bool, string, FileAttributes, Predicate{IFileInfo})"/>
    public IEnumerable<IFileInfo> SearchChildren(string as_ParentPath, IEnumerable<e_FileProperty> ak_Properties, bool ab_Recursively,
      string as_NameFilter, FileAttributes ae_AttributeFilter, Predicate<IFileInfo> ak_CustomFilter)
    {
      // A null or empty filter means every name.
      if (string.IsNullOrEmpty(as_NameFilter)) {
        as_NameFilter = "*";
      }
      Predicate<IFileInfo> lk_CustomFilter = ak_CustomFilter;
      // When recursing with a real pattern, the pattern moves into the predicate and the provider
      // lists "*". Subdirectories whose own names do not match must still be entered, and passing
      // the pattern to the provider would hide them.
      if (ab_Recursively && (as_NameFilter.Length != 1 || as_NameFilter[0] != '*')) {
        lk_CustomFilter = ak_CustomFilter != null ? new Predicate<IFileInfo>(new k_CombyNameFilter(as_NameFilter, ak_CustomFilter).IsMatch) : new Predicate<IFileInfo>(new k_NameFilter(as_NameFilter).IsMatch);
        as_NameFilter = "*";
      }
      // Checks whether the caller set any kind bit, for files or for any directory kind.
      if ((ae_AttributeFilter & FilesOnlyMask) == 0 && (ae_AttributeFilter & AllDirectoriesOnlyMask) == 0) {
        ae_AttributeFilter |= FilesOnlyMask; // If no flag is set, then the filter is changed to get the files.
      }
      // A filter with only kind bits would fail the "any attribute bit" test for every item, so
      // all attribute bits are added.
      if ((ae_AttributeFilter & AttributesOnlyMask) == 0) {
        ae_AttributeFilter |= AttributesOnlyMask;
      }
      as_ParentPath = ((IFileSystem)this).RemoveTrailingSeparator(as_ParentPath);
      return _SearchChildren(as_ParentPath, mk_Provider.GetDirectory(GetPhysicalPath(as_ParentPath)),
        r_FilePropertiesEx.Convert(ak_Properties), ab_Recursively, as_NameFilter, ae_AttributeFilter, lk_CustomFilter);
    }

    /// <inheritdoc cref="IFileSystem.CreateDirectory(string)"/>
    public IFileInfo CreateDirectory(string as_Path)
    {
      // Unlike CreateFile, this removes a trailing separator first so the returned info gets a
      // proper Name.
      as_Path = ((IFileSystem)this).RemoveTrailingSeparator(as_Path);
      string ls_PhysPath = GetPhysicalPath(as_Path);
      mk_Provider.CreateDirectory(ls_PhysPath);
      IFileInfo lk_FileInfo = new k_FileInfo();
      // The info is loaded after creation, so it reflects what the provider reports for the new
      // directory.
      _Load(lk_FileInfo, as_Path, ls_PhysPath, r_FilePropertiesEx.SystemProperties);
      return lk_FileInfo;
    }

    /// <inheritdoc cref="IFileSystem.CreateFile(string)"/>
    public IFileInfo CreateFile(string as_Path)
    {
      string ls_PhysPath = GetPhysicalPath(as_Path);
      mk_Provider.CreateFile(ls_PhysPath);
      IFileInfo lk_FileInfo = new k_FileInfo();
      _Load(lk_FileInfo, as_Path, ls_PhysPath, r_FilePropertiesEx.SystemProperties);
      return lk_FileInfo;
    }

    /// <inheritdoc cref="IFileSystem.Create(IFileInfo)"/>
    public void Create(IFileInfo ak_NewInfo)
    {
      string ls_Path = GetFullPath(ak_NewInfo);
      string ls_PhysPath = GetPhysicalPath(ls_Path);
      // IsFile picks between creating a file and creating a directory.
      if (ak_NewInfo.IsFile) {
        mk_Provider.CreateFile(ls_PhysPath);
      }
      else {
        mk_Provider.CreateDirectory(ls_PhysPath);
      }
      // The saved properties are the ones present on the info (its Indexes), minus the path bits
      // already used to find the location.
      r_FilePropertiesEx lr_Properties = new r_FilePropertiesEx(ak_NewInfo.Indexes);
      lr_Properties.RemoveMask(e_FilePropertyMask.PathTypeContentTypeMask);
      _Save(ak_NewInfo, ls_Path, ls_PhysPath, lr_Properties);
    }

    /// <inheritdoc cref="IFileSystem.CreateChild(IFileInfo, IFileInfo)"/>
    public void CreateChild(IFileInfo ak_ParentInfo, IFileInfo ak_NewChildInfo)
    {
      string ls_Path = GetFullPath(ak_ParentInfo);
      // The child's physical path is built from the parent's physical path and the child's Name,
      // and the logical path from the parent's logical path in the same way.
      string ls_PhysPath = GetPhysicalPath(ls_Path) + DirectorySeparatorChar + ak_NewChildInfo.Name;
      if (ak_NewChildInfo.IsFile) {
        mk_Provider.CreateFile(ls_PhysPath);
      }
      else {
        mk_Provider.CreateDirectory(ls_PhysPath);
      }

      string ls_ChildPath = ls_Path + DirectorySeparatorChar + ak_NewChildInfo.Name;
      r_FilePropertiesEx lr_Properties = new r_FilePropertiesEx(ak_NewChildInfo.Indexes);
      lr_Properties.RemoveMask(e_FilePropertyMask.PathTypeContentTypeMask);
      _Save(ak_NewChildInfo, ls_ChildPath, ls_PhysPath, lr_Properties);
    }

    /// <inheritdoc cref="IFileSystem.CopyFile(string, string, bool)"/>
    public void CopyFile(string as_SrcPath, string as_DestPath, bool ab_Overwrite)
    {
      mk_Provider.CopyFile(GetPhysicalPath(as_SrcPath), GetPhysicalPath(as_DestPath), ab_Overwrite);
    }

    /// <inheritdoc cref="IFileSystem.CopyDirectory(string, string, bool)"/>
    public void CopyDirectory(string as_SrcPath, string as_DestPath, bool ab_Overwrite)
    {
      // Lists every source file and directory (all attributes, since 616 adds them) as physical
      // paths before the destination is touched. Items that appear during the copy, for instance
      // inside a destination nested in the source, are not in the list and are skipped.
      var allowedToCopyPaths = SearchChildren(as_SrcPath, new e_FileProperty[] {e_FileProperty.Name, e_FileProperty.DirectoryName}, true, "*", DirectoriesAndFilesFilter, null).Select(element => GetPhysicalPath(element.FullPath)).ToArray();

      as_SrcPath = ((IFileSystem)this).RemoveTrailingSeparator(as_SrcPath);
      as_DestPath = ((IFileSystem)this).RemoveTrailingSeparator(as_DestPath);
      IFileItem lk_SrcPhysItem = mk_Provider.GetDirectory(GetPhysicalPath(as_SrcPath));
      string ls_DestPhysPath = GetPhysicalPath(as_DestPath);
      // A missing destination is created; an existing one is an error unless ab_Overwrite is set,
      // in which case the content is copied into it and existing files are overwritten.
      if (!mk_Provider.TryLoadAttributes(ls_DestPhysPath, out _)) {
        mk_Provider.CreateDirectory(ls_DestPhysPath);
      }
      else if (!ab_Overwrite) {
        throw new IOException($"Directory {as_DestPath} already exists");
      }
      _CopyDirectoryContent(lk_SrcPhysItem, ls_DestPhysPath, allowedToCopyPaths);
      // The top directory's protective attributes are set last, after all content is in place, as
      // in _CopyDirectoryContent.
      if ((lk_SrcPhysItem.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly | FileAttributes.System)) != 0) {
        mk_Provider.SaveAttributes(ls_DestPhysPath, lk_SrcPhysItem.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly | FileAttributes.System));
      }
    }

    /// <inheritdoc cref="IFileSystem.TryCopyMoveDirectory(string, string, bool, bool, BinaryOpCondition, BinaryOpCondition, BinaryOpErrorCondition, object)"/>
    public bool TryCopyMoveDirectory(string as_SrcPath, string as_DestPath, bool ab_Overwrite, bool ab_Move,
      BinaryOpCondition ak_PreContinue, BinaryOpCondition ak_PostContinue, BinaryOpErrorCondition ak_ErrorContinue, object ak_Parameter)
    {
      as_SrcPath = ((IFileSystem)this).RemoveTrailingSeparator(as_SrcPath);
      as_DestPath = ((IFileSystem)this).RemoveTrailingSeparator(as_DestPath);

      IFileItem lk_SrcPhysItem = mk_Provider.GetDirectory(GetPhysicalPath(as_SrcPath));
      // Overwrite is checked only for the top-level destination; everything below is always
      // overwritten by _TryCopyMoveFileSystemInfo.
      if (!ab_Overwrite && mk_Provider.TryLoadAttributes(GetPhysicalPath(as_DestPath), out _)) {
        throw new IOException($"Directory {as_DestPath} already exists");
      }
      // The source directory counts as the first item, so the pre-callback sees it before any of
      // its children.
      return _TryCopyMoveFileSystemInfo(lk_SrcPhysItem, as_SrcPath, GetPhysicalPath(as_DestPath), as_DestPath,
        ab_Move, ak_PreContinue, ak_PostContinue, ak_ErrorContinue, ak_Parameter);
    }

    /// <inheritdoc cref="IFileSystem.MoveFile(string, string, bool)"/>
    public void MoveFile(string as_SrcPath, string as_DestPath, bool ab_Overwrite)
    {
      mk_Provider.MoveFile(GetPhysicalPath(as_SrcPath), GetPhysicalPath(as_DestPath), ab_Overwrite);
    }

    /// <inheritdoc cref="IFileSystem.MoveDirectory(string, string, bool)"/>
    public void MoveDirectory(string as_SrcPath, string as_DestPath, bool ab_Overwrite)
    {
      mk_Provider.MoveDirectory(GetPhysicalPath(as_SrcPath), GetPhysicalPath(as_DestPath), ab_Overwrite);
    }

    /// <inheritdoc cref="IFileSystem.DeleteFile(string)"/>
    public void DeleteFile(string as_Path)
    {
      mk_Provider.DeleteFile(GetPhysicalPath(as_Path));
    }

    /// <inheritdoc cref="IFileSystem.DeleteDirectory(string, bool)"/>
    public void DeleteDirectory(string as_Path, bool ab_Recursively)
    {
      as_Path = ((IFileSystem)this).RemoveTrailingSeparator(as_Path);
      IFileItem lk_PhysItem = mk_Provider.GetDirectory(GetPhysicalPath(as_Path));
      // When the provider's item reports IsEmpty, the call returns without deleting anything.
      if (lk_PhysItem.IsEmpty) {
        return;
      }
      // Protection is removed from the directory before its contents, so the later Delete is not
      // blocked by its own flags.
      if ((lk_PhysItem.Attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly)) != 0) { // We have to remove the protective attributes manually
        lk_PhysItem.Attributes &= ~(FileAttributes.Hidden | FileAttributes.ReadOnly);
        mk_Provider.Save(lk_PhysItem, e_FilePropertyMask.Attributes);
      }
      // Without ab_Recursively only the directory itself is deleted; any contents are left to the
      // provider's Delete.
      if (ab_Recursively) {
        _DeleteDirectoryContent(lk_PhysItem);
      }
      mk_Provider.Delete(lk_PhysItem);
    }

    /// <inheritdoc cref="IFileSystem.TryDeleteDirectoryRecursively(string, UnaryOpCondition, UnaryOpCondition, UnaryOpErrorCondition, object)"/>
    public bool TryDeleteDirectoryRecursively(string as_Path, UnaryOpCondition ak_PreContinue,
      UnaryOpCondition ak_PostContinue, UnaryOpErrorCondition ak_ErrorContinue, object ak_Parameter)
    {
      as_Path = ((IFileSystem)this).RemoveTrailingSeparator(as_Path);
      IFileItem lk_PhysItem = mk_Provider.GetDirectory(GetPhysicalPath(as_Path));
      // An IsEmpty item counts as success without any callbacks being invoked.
      if (lk_PhysItem.IsEmpty) {
        return true;
      }

      return _TryDeleteDirectoryInfo(lk_PhysItem, as_Path, ak_PreContinue, ak_PostContinue, ak_ErrorContinue, ak_Parameter);
    }

    /// <inheritdoc cref="IFileSystem.OpenRead(string)"/>
    public Stream OpenRead(string as_Path)
    {
      // Opens an existing file read-only; other handles may read at the same time but not write.
      return mk_Provider.OpenFile(GetPhysicalPath(as_Path), FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    /// <inheritdoc cref="IFileSystem.OpenWrite(string, FileMode)"/>
    public Stream OpenWrite(string as_Path, FileMode ae_Mode)
    {
      // Write access with the caller's mode; other handles may still open the file for reading.
      return mk_Provider.OpenFile(GetPhysicalPath(as_Path), ae_Mode, FileAccess.Write, FileShare.Read);
    }

    /// <inheritdoc cref="IFileSystem.Open(string, FileMode, FileAccess, FileShare)"/>
    public Stream Open(string as_Path, FileMode ae_Mode, FileAccess ae_Access, FileShare ae_Share)
    {
      return mk_Provider.OpenFile(GetPhysicalPath(as_Path), ae_Mode, ae_Access, ae_Share);
    }

    /// <summary>
    /// Removes the trailing '\' char from the end of the path.
    /// </summary>
    /// <param name="path">The path to normalize.</param>
    /// <returns>The modified path. May return the original string if not needed to change.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string RemoveTrailingSeparatorChar(string path)
    {
      // Uses the platform separator, so paths built with a different separator are returned
      // unchanged.
      return path.RemoveTrailingSeparator(DirectorySeparatorChar);
    }

    /// <summary>
    /// Gets the path of the directory of a node from its path.
    /// </summary>
    /// <param name="path">The path of the node to work with.</param>
    /// <returns>The path of the parent directory. Returns empty string for root, whose path is without '\'.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string GetDirectoryName(string path)
    {
      // E.g. "C:\a\b" gives "C:\a", "C:\a" gives "C:", and "\a" or "a" give an empty string.
      int li_Length = path.Length;
      int li_Index = path.LastIndexOf(DirectorySeparatorChar);
      if (li_Index == -1) {
        return string.Empty;
      }
      return path.Substring(0, li_Index);
    }

    /// <summary>
    /// Determines the path string of a file info based on its directory and name properties.
    /// </summary>
    /// <returns>1.) string - The full path of the file info (including name and directory). Returns null, if cannot determine the full path due to information missing.</returns>
    public static string GetFullPath(IFileInfo ak_FileInfo)
    {
      // 12.5.2015, 1:46: We take out check for trailing DirectorySeparatorChar from here to optimize speed and because we do not want to call this function only due to removing of the trailing '\', but to get the full path.
      if (ak_FileInfo.HasAll(e_FilePropertyMask.PathMask)) {
        // E.g. DirectoryName "C:\a" and Name "b" give "C:\a\b".
        return ak_FileInfo.DirectoryName + DirectorySeparatorChar + ak_FileInfo.Name;
      }
      // With only Name set, the name alone is returned as a relative path.
      if (ak_FileInfo.HasAny(e_FilePropertyMask.Name)) {
        return ak_FileInfo.Name;
      }
      return null; // why not String::Empty as root does not have DirectoryName, but this could lead to return @"\B" instead of "B" as full name of some root directory named "B" during @"A\" + '\' + @"B"
    }
  }
}
