using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dralevio.Common.FileSystem
{
    /// <summary>
    /// File properties held in memory: each property is present once it was set.
    /// </summary>
    public class k_FileInfo : IFileInfo, IFileItem
    {
        private readonly Dictionary<e_FileProperty, object> mk_Values = new Dictionary<e_FileProperty, object>();

        public k_FileInfo()
        {
        }

        public k_FileInfo(string as_DirectoryName, string as_Name)
        {
            DirectoryName = as_DirectoryName;
            Name = as_Name;
        }

        public IEnumerable<e_FileProperty> Indexes
        {
            get { return mk_Values.Keys.ToList(); }
        }

        public bool Has(e_FileProperty ae_Property)
        {
            return mk_Values.ContainsKey(ae_Property);
        }

        public bool HasAll(e_FilePropertyMask ae_Mask)
        {
            return (Mask & ae_Mask) == ae_Mask;
        }

        public bool HasAny(e_FilePropertyMask ae_Mask)
        {
            return (Mask & ae_Mask) != 0;
        }

        private e_FilePropertyMask Mask
        {
            get { return r_FileProperties.MakeMask(mk_Values.Keys); }
        }

        public object Get(e_FileProperty ae_Property)
        {
            return mk_Values[ae_Property];
        }

        public T Get<T>(e_FileProperty ae_Property)
        {
            object lk_Value = Get(ae_Property);
            return lk_Value is T lk_Typed ? lk_Typed : (T)Convert.ChangeType(lk_Value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        public bool TryGet(e_FileProperty ae_Property, out object ak_Value)
        {
            return mk_Values.TryGetValue(ae_Property, out ak_Value);
        }

        public void Set(e_FileProperty ae_Property, object ak_Value)
        {
            mk_Values[ae_Property] = ak_Value;
        }

        private T GetOrDefault<T>(e_FileProperty ae_Property)
        {
            return mk_Values.TryGetValue(ae_Property, out object lk_Value) ? (T)lk_Value : default(T);
        }

        public string Name { get { return GetOrDefault<string>(e_FileProperty.Name); } set { Set(e_FileProperty.Name, value); } }
        public string DirectoryName { get { return GetOrDefault<string>(e_FileProperty.DirectoryName); } set { Set(e_FileProperty.DirectoryName, value); } }
        public string FullPath { get { return k_LocalFileSystem.GetFullPath(this); } }
        public bool HasName { get { return Has(e_FileProperty.Name); } }
        public bool HasDirectoryName { get { return Has(e_FileProperty.DirectoryName); } }
        public bool IsEmpty { get { return mk_Values.Count == 0; } }
        public bool HasAttributes { get { return Has(e_FileProperty.Attributes); } }
        public FileAttributes Attributes { get { return GetOrDefault<FileAttributes>(e_FileProperty.Attributes); } set { Set(e_FileProperty.Attributes, value); } }
        public bool IsFile { get { return HasAttributes && (Attributes & FileAttributes.Directory) == 0; } }
        public bool IsDirectory { get { return HasAttributes && (Attributes & FileAttributes.Directory) != 0; } }
        public bool IsReadOnly { get { return (Attributes & FileAttributes.ReadOnly) != 0; } set { SetFlag(FileAttributes.ReadOnly, value); } }
        public bool IsHidden { get { return (Attributes & FileAttributes.Hidden) != 0; } set { SetFlag(FileAttributes.Hidden, value); } }
        public bool IsSystem { get { return (Attributes & FileAttributes.System) != 0; } set { SetFlag(FileAttributes.System, value); } }
        public bool HasCreationTime { get { return Has(e_FileProperty.CreationTime); } }
        public DateTime CreationTimeUtc { get { return GetOrDefault<DateTime>(e_FileProperty.CreationTime); } set { Set(e_FileProperty.CreationTime, value); } }
        public bool HasLastWriteTime { get { return Has(e_FileProperty.LastWriteTime); } }
        public DateTime LastWriteTimeUtc { get { return GetOrDefault<DateTime>(e_FileProperty.LastWriteTime); } set { Set(e_FileProperty.LastWriteTime, value); } }
        public bool HasLastAccessTime { get { return Has(e_FileProperty.LastAccessTime); } }
        public DateTime LastAccessTimeUtc { get { return GetOrDefault<DateTime>(e_FileProperty.LastAccessTime); } set { Set(e_FileProperty.LastAccessTime, value); } }
        public bool HasLength { get { return Has(e_FileProperty.Size); } }
        public long Length { get { return GetOrDefault<long>(e_FileProperty.Size); } set { Set(e_FileProperty.Size, value); } }
        public bool HasChecksum { get { return Has(e_FileProperty.Checksum); } }
        public uint Checksum { get { return GetOrDefault<uint>(e_FileProperty.Checksum); } set { Set(e_FileProperty.Checksum, value); } }
        public bool HasVersion { get { return Has(e_FileProperty.Version); } }
        public Version Version { get { return GetOrDefault<Version>(e_FileProperty.Version); } set { Set(e_FileProperty.Version, value); } }
        public bool HasDescription { get { return Has(e_FileProperty.Description); } }
        public string Description { get { return GetOrDefault<string>(e_FileProperty.Description); } set { Set(e_FileProperty.Description, value); } }
        public bool HasArchitecture { get { return Has(e_FileProperty.Architecture); } }
        public e_ProcessorArchitecture Architecture { get { return GetOrDefault<e_ProcessorArchitecture>(e_FileProperty.Architecture); } set { Set(e_FileProperty.Architecture, value); } }

        private void SetFlag(FileAttributes ae_Flag, bool ab_Set)
        {
            Attributes = ab_Set ? Attributes | ae_Flag : Attributes & ~ae_Flag;
        }

        public override string ToString()
        {
            return FullPath;
        }
    }
}
