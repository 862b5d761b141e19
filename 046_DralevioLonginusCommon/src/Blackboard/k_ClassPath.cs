/*
 * Builds dotted string keys from the way classes are nested. Each key class derives from
 * k_ClassPath of itself, so its inherited static FN, FP and CN read its own reflected full name.
 * Two trees, CtS and StC, nest such classes, and a key is the chain of type names from the root
 * down, e.g. CtS.VNC.Server.Port. Files under CtS.SiteRemote.Config adds static helpers that
 * append a fixed segment and an app name to its own FP. Its static readonly prefixes are computed
 * when Files is first touched.
 */
using System;

namespace Dralevio.Longinus.Common.Blackboard
{
    /// <summary>
    /// T is meant to be the deriving class itself: the getters use only typeof(T), so a class
    /// passing a different T gets that other type's names.
    /// </summary>
    public class k_ClassPath<T>
    {
        /// <summary>
        /// Returns the T fullname without its namespace, replacing "+" by "."
        /// </summary>
        public static string FN
        {
            get
            {
                // FullName joins nested types with '+', e.g.
                // Dralevio.Longinus.Common.Blackboard.CtS+VNC+Server.
                string ls_FN = typeof(T).FullName; // namespace+element
                // The last '.' is the one before the outermost class, because nested names are
                // joined by '+'. Cutting there and replacing '+' yields CtS.VNC.Server. A type
                // with no namespace has no '.' and keeps its whole name.
                int li_DotIndex = ls_FN.LastIndexOf('.');
                return (li_DotIndex != -1 ? ls_FN.Substring(li_DotIndex + 1) : ls_FN).Replace('+', '.');
            }
        }

        /// <summary>
        /// Returns the T fullname without its namespace, replacing "+" by "." and appending "."
        /// </summary>
        public static string FP
        {
            get
            {
                // The trailing dot lets callers append child segments, e.g.
                // CtS.SiteRemote.Config.Files. followed by /m/.
                return FN + ".";
            }
        }

        /// <summary>
        /// Returns a string containing the name of the T class.
        /// </summary>
        public static string CN
        {
            get
            {
                string ls_FN = typeof(T).FullName; // namespace+element
                // Unlike FN, this search includes '+', so only the innermost name remains:
                // CtS+VNC+Server gives Server. Keys in different trees therefore share a CN;
                // CtS.TorrentManager and StC.TorrentManager both give TorrentManager.
                int li_DotIndex = ls_FN.LastIndexOfAny(new [] { '+', '.' });
                if (li_DotIndex == -1)
                    return ls_FN;
                else
                {
                    return ls_FN.Substring(li_DotIndex + 1);
                }
            }
        }
    }

    /// <summary>
    /// CtS and StC hold separate trees. A same-named class under each, such as TorrentManager.Port,
    /// is a distinct type whose FN starts with its own root.
    /// </summary>
    public class CtS: k_ClassPath<CtS>
    {
        public class ContentManagement: k_ClassPath<ContentManagement>
        {
            public class SyncRootFolder: k_ClassPath<SyncRootFolder>
            {
            }

            public class Active: k_ClassPath<Active>
            {
            }

            public class FolderSync : k_ClassPath<FolderSync>
            {
            }

        }

        public class Communication : k_ClassPath<Communication>
        {
            public class ValidateServerCertificate : k_ClassPath<ValidateServerCertificate>
            {
            }
        }

        public class GeoLocation : k_ClassPath<GeoLocation>
        {
        }

        public class VNC : k_ClassPath<VNC>
        {
            public class Server : k_ClassPath<Server>
            {
                public class Port : k_ClassPath<Port>
                {
                }

                public class Password : k_ClassPath<Password>
                {
                }

                public class Available : k_ClassPath<Available>
                {
                }
            }
        }

        public class Security : k_ClassPath<Security>
        {
            public class MasterPassword : k_ClassPath<MasterPassword>
            {
            }
        }

        public class SiteRemote : k_ClassPath<SiteRemote>
        {
            public class GeoPosition : k_ClassPath<GeoPosition>
            {
                public class UpdateOnlyIfMoved : k_ClassPath<UpdateOnlyIfMoved>
                {
                }

                public class UpdateLogging : k_ClassPath<UpdateLogging>
                {
                }

                public class UpdateIntervalInSeconds : k_ClassPath<UpdateIntervalInSeconds>
                {
                }
            }

            public class Config : k_ClassPath<Config>
            {
                public class Files : k_ClassPath<Files>
                {
                    /// <summary>
                    /// FP here resolves through k_ClassPath&lt;Files&gt;, giving
                    /// CtS.SiteRemote.Config.Files./m/; both the dot from FP and the slash stay in
                    /// the key.
                    /// </summary>
                    public static readonly string Meta = FP + "/m/";

                    public static readonly string Data = FP + "/d/";

                    /// <summary>
                    /// For app name GarmeVan this returns CtS.SiteRemote.Config.Files./m/GarmeVan.
                    /// A null name is concatenated as empty, which leaves only the prefix.
                    /// </summary>
                    public static string GetFileInfoKey(string as_AppName)
                    {
                        return Meta + as_AppName;
                    }

                    /// <summary>
                    /// Same prefix as GetFileInfoKey with /SetMethod appended, so this key extends
                    /// the file info key of the same app.
                    /// </summary>
                    public static string GetSetMethodKey(string as_AppName)
                    {
                        return Meta + as_AppName + "/SetMethod";
                    }

                    /// <summary>
                    /// Uses the /d/ segment, so content keys never equal the /m/ metadata keys,
                    /// whatever app names are used.
                    /// </summary>
                    public static string GetContentKey(string as_AppName)
                    {
                        return Data + as_AppName;
                    }

                    /// <summary>
                    /// A third segment, /dcf/, for feature keys; GetFeaturesKey appends the app
                    /// name to it the same way.
                    /// </summary>
                    public static readonly string Features = FP + "/dcf/";

                    public static string GetFeaturesKey(string as_AppName)
                    {
                        return Features + as_AppName;
                    }
                }
            }
        }

        public class TorrentManager : k_ClassPath<TorrentManager>
        {
            public class Torrents : k_ClassPath<Torrents>
            {
            }

            public class Port : k_ClassPath<Port>
            {
            }

            public class PeerId : k_ClassPath<PeerId>
            {
            }
        }

        public class MachineInfo : k_ClassPath<MachineInfo>
        {
            public class IPv6Address : k_ClassPath<IPv6Address>
            {
            }
        }
    }

    /// <summary>
    /// Second tree rooted at StC, whose keys begin with StC. instead of CtS.
    /// </summary>
    public class StC: k_ClassPath<StC>
    {
        public class TorrentManager: k_ClassPath<TorrentManager>
        {
            public class Torrents: k_ClassPath<Torrents>
            {
            }

            public class Port: k_ClassPath<Port>
            {
            }

            public class PeerId: k_ClassPath<PeerId>
            {
            }

            public class Peers: k_ClassPath<Peers>
            {
            }
        }

        public class ContentManagement: k_ClassPath<ContentManagement>
        {
            public class FolderSync : k_ClassPath<FolderSync>
            {
            }

            public class UseHttpDownload: k_ClassPath<UseHttpDownload>
            {
            }

            public class FileSyncDownloadFromSec: k_ClassPath<FileSyncDownloadFromSec>
            {
            }

            public class FileSyncDownloadToSec: k_ClassPath<FileSyncDownloadToSec>
            {
            }
        }

        public class MachineInfo: k_ClassPath<MachineInfo>
        {
            public class Id: k_ClassPath<Id>
            {
            }

            public class Name: k_ClassPath<Name>
            {
            }

            /// <summary>
            /// Eg, "Inventory/SomeTeam/Floor2/Reception1"
            /// </summary>
            public class LocationInTreeview: k_ClassPath<LocationInTreeview>
            {
            }

            public class SupportInfo: k_ClassPath<SupportInfo>
            {
            }
        }

        public class TeamInfo: k_ClassPath<TeamInfo>
        {
            public class Name: k_ClassPath<Name>
            {
            }
        }

        public class Security: k_ClassPath<Security>
        {
            public class MasterPassword: k_ClassPath<MasterPassword>
            {
            }

            public class Users: k_ClassPath<Users>
            {
            }
        }

        public class VNC: k_ClassPath<VNC>
        {
            public class Repeater: k_ClassPath<Repeater>
            {
                public class ServerPort: k_ClassPath<ServerPort>
                {
                }

                public class ServerWsEndpoint: k_ClassPath<ServerWsEndpoint>
                {
                }
            }
        }

        public class Server: k_ClassPath<Server>
        {
            /// <summary>
            /// CtS / Server / Version describes the server version in the format 16.5.247.<b>16181</b>
            /// </summary>
            public class Version: k_ClassPath<Version>
            {
            }
        }
    }
}
