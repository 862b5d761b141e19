/*
 * Builds a JSON-ready tree describing a file or directory. GetFileInfo is the entry point: it
 * resolves the path to a directory or a file, loads properties through a
 * k_LocalFilePropertyProvider, and converts each k_FileInfo with FromFileInfo. For a directory,
 * the recursive WriteInformationElement lists subdirectories first and then files, filtered by a
 * case-insensitive name substring. It pages them with a skip count and a take count passed by ref
 * through the whole recursion, so entries skipped or taken in subdirectories use up the same
 * budget. Failures come back in Error rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dralevio.Common;
using Dralevio.Common.FileSystem;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    [JsonObject] 
    internal sealed class SerializableFileInfo
    {
        /// <summary>
        /// Created once by the static constructor from the default logger factory; only the two
        /// directory-reading helpers write to it.
        /// </summary>
        private static readonly ILogger Log; 

        public SerializableFileInfo()
        {
        }

        static SerializableFileInfo()
        {
            var factory = LoggerFactory.Default;
            Log = factory.Create( nameof( SerializableFileInfo ) );
        }

        [JsonProperty( PropertyName = "accessed" )]
        [JsonConverter( typeof( IsoDateTimeConverter ) )]
        public DateTimeOffset Accessed { get; set; }

        [JsonProperty( PropertyName = "architecture" )]
        public e_ProcessorArchitecture Architecture { get; set; }

        [JsonProperty( PropertyName = "attributes" )]
        public FileAttributes Attributes { get; set; }

        [JsonProperty( PropertyName = "description" )]
        public string Description { get; set; }

        [JsonProperty( PropertyName = "checksum" )]
        public uint Checksum { get; set; }

        [JsonProperty( PropertyName = "version" )]
        public string Version { get; set; }

        [JsonProperty( PropertyName = "name" )]
        public string Name { get; set; }

        [JsonProperty( PropertyName = "directory" )]
        public string Directory { get; set; }

        [JsonProperty( PropertyName = "parent" )]
        public SerializableFileInfo Parent { get; set; }

        [JsonProperty( PropertyName = "children" )]
        public IEnumerable<SerializableFileInfo> Children { get; set; }

        [JsonProperty( PropertyName = "size" )]
        public long Size { get; set; }

        [JsonProperty( PropertyName = "modified" )]
        [JsonConverter( typeof( IsoDateTimeConverter ) )]
        public DateTimeOffset Modified { get; set; }

        [JsonProperty( PropertyName = "created" )]
        [JsonConverter( typeof( IsoDateTimeConverter ) )]
        public DateTimeOffset Created { get; set; }

        /// <summary>
        /// Holds a new Exception carrying only the caught message, so the original exception type
        /// and stack trace are not sent.
        /// </summary>
        [JsonProperty( PropertyName = "error" )]
        public Exception Error { get; internal set; }

        /// <summary>
        /// Copies only the properties whose Has flag is set; the rest keep their defaults, such as
        /// null strings, zero sizes and default DateTimeOffset values. Name and Directory are also
        /// skipped when empty, and Directory goes through EnsureEnds with the platform separator.
        /// </summary>
        public static SerializableFileInfo FromFileInfo( k_FileInfo fileInfo )
        {
            var info = new SerializableFileInfo();

            if ( fileInfo.HasName && !string.IsNullOrEmpty( fileInfo.Name ) )
            {
                info.Name = fileInfo.Name;
            }

            if ( fileInfo.HasDirectoryName && !string.IsNullOrEmpty( fileInfo.DirectoryName ) )
            {
                info.Directory = fileInfo.DirectoryName.EnsureEnds( Path.DirectorySeparatorChar );
            }

            if ( fileInfo.HasAttributes )
            {
                info.Attributes = fileInfo.Attributes;
            }

            if ( fileInfo.HasLastWriteTime )
            {
                info.Modified = fileInfo.LastWriteTimeUtc;
            }

            if ( fileInfo.HasCreationTime )
            {
                info.Created = fileInfo.CreationTimeUtc;
            }

            if ( fileInfo.HasLastAccessTime )
            {
                info.Accessed = fileInfo.LastAccessTimeUtc;
            }

            if ( fileInfo.HasLength )
            {
                info.Size = fileInfo.Length;
            }

            if ( fileInfo.HasChecksum )
            {
                info.Checksum = fileInfo.Checksum;
            }

            if ( fileInfo.HasArchitecture )
            {
                info.Architecture = fileInfo.Architecture;
            }

            if ( fileInfo.HasVersion )
            {
                info.Version = fileInfo.Version.ToString();
            }

            if ( fileInfo.HasDescription )
            {
                info.Description = fileInfo.Description;
            }

            return info;
        }

        #region Internals

        /// <summary>
        /// skip and take are copied into locals and passed by ref, so the whole recursion shares
        /// one running count. A negative take never reaches zero and so sets no limit. A path that
        /// is neither an existing directory nor an existing file yields an entry with only
        /// Directory and Name and no Error.
        /// </summary>
        public static SerializableFileInfo GetFileInfo(
                string path,
                e_DirectoryInfoDetails details,
                string search,
                long skip,
                long take,
                CancellationToken cancellationToken )
        {
            var propertyProvider = new k_LocalFilePropertyProvider( new FileOpener() );

            try
            {
                // The separator is appended before the existence check, so a path naming a file
                // fails this test and falls through to the file branch.
                var dir = new DirectoryInfo( path.EnsureEnds( Path.DirectorySeparatorChar ) );

                if ( !dir.Exists )
                {
                    var file = new System.IO.FileInfo( path );
                    if ( !file.Exists )
                    {
                        return new SerializableFileInfo
                        {
                                Directory = Path.GetDirectoryName( path ),
                                Name = Path.GetFileName( path )
                        };
                    }

                    // A single file is loaded with the Standard mask and gets no children.
                    return WriteInformationElement( propertyProvider, file, e_FilePropertyMask.Standard );
                }

                long offsetNegative = skip;
                long amount = take;
                // Only the top-level directory is loaded with BasicProperties; every deeper entry
                // uses Standard without ParentDirectory.
                return WriteInformationElement( propertyProvider, dir, details, search, e_FilePropertyMask.BasicProperties, ref offsetNegative, ref amount, cancellationToken );
            }
            catch ( Exception schrott )
            {
                return new SerializableFileInfo
                        {
                                Directory = Path.GetDirectoryName( path ),
                                Name = Path.GetFileName( path ),
                                Error = new Exception( schrott.Message )
                        };
            }
        }

        /// <summary>
        /// Fills a new k_FileInfo through the provider, loading only the properties chosen by the
        /// mask.
        /// </summary>
        private static k_FileInfo CreateFileInfo(
                IStandardFilePropertyProvider propertyProvider,
                FileSystemInfo file,
                e_FilePropertyMask properties )
        {
            Requires.NotNull( propertyProvider, nameof( propertyProvider ) );

            var fileInfo = new k_FileInfo();
            propertyProvider.Load( fileInfo, r_FileSystemItem.Create( file ), properties );
            return fileInfo;
        }

        private static SerializableFileInfo WriteInformationElement( 
                IStandardFilePropertyProvider propertyProvider, 
                System.IO.FileInfo file, 
                e_FilePropertyMask filePropMask )
        {
            Requires.NotNull( propertyProvider, nameof( propertyProvider ) );

            return FromFileInfo( CreateFileInfo( propertyProvider, file, filePropMask ) );
        }

        /// <summary>
        /// Builds the entry for rootDir and, unless depthDetails is Single, its Parent and its
        /// filtered children. amount counts the entries still to add: zero means stop, and a
        /// negative value means no limit. offsetNegative counts the matching entries still to skip.
        /// Example: skip 1, take 2, no search, ChildItems, and a root with directories A and B and
        /// files x and y. A uses up the skip, B is added leaving 1, x is added leaving 0, and y
        /// ends the file loop, so the children are B and x.
        /// </summary>
        private static SerializableFileInfo WriteInformationElement(
                IStandardFilePropertyProvider propertyProvider, 
                DirectoryInfo rootDir,
                e_DirectoryInfoDetails depthDetails,
                string search,
                e_FilePropertyMask filePropMask,
                ref long offsetNegative,
                ref long amount,
                CancellationToken cancellationToken )
        {
            Requires.NotNull( propertyProvider, nameof( propertyProvider ) );

            var rootFileInfo = FromFileInfo( CreateFileInfo( propertyProvider, rootDir, filePropMask ) );
            // This applies only when the mask asks for the parent directory, and the recursive
            // child calls strip that flag. On Linux, an entry with no directory, other than "/"
            // itself, is given "/" as its directory.
            if ( filePropMask.HasFlag( e_FilePropertyMask.ParentDirectory ) )
            {
                if ( string.IsNullOrEmpty( rootFileInfo.Directory ) &&
                     rootFileInfo.Name != "/" &&
                     RuntimeInformation.IsOSPlatform( OSPlatform.Linux ) )
                {
                    rootFileInfo.Directory = "/";
                }
            }

            // A bare drive designator such as "C:" gets the separator appended so that it names
            // the drive's root.
            if ( rootFileInfo.Directory != null && rootFileInfo.Directory.EndsWith( ':' ) )
            {
                rootFileInfo.Directory += Path.DirectorySeparatorChar;
            }

            // Single stops here: there is no Parent and Children stays null, which the calling
            // loop reads as having no children.
            if ( depthDetails == e_DirectoryInfoDetails.Single )
            {
                return rootFileInfo;
            }

            var parent = rootDir.Parent;
            if ( parent != null )
            {
                // The ".." entry is built straight from the DirectoryInfo, without the property
                // provider, and holds only the name, attributes and last write time.
                var parentFileInfo = new k_FileInfo
                {
                        Name = "..",
                        Attributes = parent.Attributes,
                        LastWriteTimeUtc = parent.LastWriteTimeUtc,
                };
                rootFileInfo.Parent = FromFileInfo( parentFileInfo );
            }

            // ChildItems lists one level, because children are built with Single and return at
            // once. Any value other than Single or ChildItems is passed on unchanged, so the
            // listing recurses through every subdirectory.
            if ( depthDetails == e_DirectoryInfoDetails.ChildItems )
            {
                // single level of recursion or none 
                depthDetails = e_DirectoryInfoDetails.Single;
            }

            var children = new List<SerializableFileInfo>();
            var dirs = GetDirectories( rootDir );
            foreach ( var directoryInfo in dirs )
            {
                if ( amount == 0 )
                {
                    break;
                }

                if ( cancellationToken.IsCancellationRequested )
                {
                    break;
                }

                bool isNameMatch = string.IsNullOrEmpty( search ) || ( directoryInfo.Name.IndexOf( search, 0, StringComparison.OrdinalIgnoreCase ) != -1 );
                bool requireReductionAmount = isNameMatch && amount > 0;
                // A matching directory reserves one slot before recursing, so its own descendants
                // cannot take the last remaining slot. The slot is handed back right after the
                // call and charged again below only if the directory is actually added.
                if ( requireReductionAmount )
                {
                    amount--;
                }
                
                var info = WriteInformationElement(
                        propertyProvider,
                        directoryInfo,
                        depthDetails,
                        search,
                        e_FilePropertyMask.Standard & ~e_FilePropertyMask.ParentDirectory,
                        ref offsetNegative,
                        ref amount,
                        cancellationToken );

                if ( requireReductionAmount )
                {
                    amount++;
                }

                // A directory that does not match is still kept when a descendant matched, so deep
                // matches keep their path; such a container costs neither skip nor take.
                bool hasChildren = ( info.Children != null && info.Children.Any() );

                if ( isNameMatch || hasChildren )
                {
                    // push to new list
                    if ( isNameMatch && offsetNegative > 0 )
                    {
                        // substract offset 
                        offsetNegative--;
                    }
                    else
                    {
                        if ( isNameMatch && amount > 0 )
                        {
                            // substract amount
                            amount--;
                        }

                        children.Add( info );
                    }
                }
            }

            var files = GetFiles( rootDir );
            foreach ( var fileInfo in files )
            {
                // Non-matching files touch neither count. A matching file first uses up any
                // remaining skip, and only then are the budget and cancellation checked.
                var isNameMatch = string.IsNullOrEmpty( search ) || fileInfo.Name.IndexOf( search, 0, StringComparison.OrdinalIgnoreCase ) != -1;
                if ( !isNameMatch )
                {
                    continue;
                }

                if ( offsetNegative > 0 )
                {
                    offsetNegative--;
                    continue;
                }

                if ( amount == 0 )
                {
                    break;
                }

                if ( cancellationToken.IsCancellationRequested )
                {
                    break;
                }

                if ( amount > 0 )
                {
                    amount--;
                }

                // Files are loaded with Standard minus ParentDirectory and never have children.
                children.Add( WriteInformationElement( propertyProvider, fileInfo, e_FilePropertyMask.Standard & ~e_FilePropertyMask.ParentDirectory ) );
            }

            // Children is never null past this point, although it may be empty.
            rootFileInfo.Children = children;
            return rootFileInfo;
        }

        /// <summary>
        /// An unreadable directory is logged and treated as having no files, so one access error
        /// does not abort the whole listing. GetDirectories below does the same for subdirectories.
        /// </summary>
        private static IEnumerable<System.IO.FileInfo> GetFiles( DirectoryInfo rootDir )
        {
            try
            {
                return rootDir.GetFiles(); 
            }
            catch ( Exception schrott )
            {
                Log.Info( schrott, "Cannot access files in '{0}', error: {1}", rootDir.FullName, schrott.Message );
                return Enumerable.Empty<System.IO.FileInfo>();
            }
        }

        private static IEnumerable<DirectoryInfo> GetDirectories( DirectoryInfo rootDir )
        {
            try
            {
                return rootDir.GetDirectories();
            }
            catch ( Exception schrott )
            {
                Log.Info( schrott, "Cannot access subdirs in '{0}', error: {1}", rootDir.FullName, schrott.Message );
                return Enumerable.Empty<DirectoryInfo>();
            }
        }

        #endregion
    }
}
