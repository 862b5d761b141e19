/*
 * Serializable record describing one executable's path, name, identifier and whether it is denied,
 * with a copy constructor for duplicating entries.
 */
using Newtonsoft.Json;

namespace GarmeVan.Common.Contracts.Service
{
    public class ExecutableAccess
    {
        public bool IsGenerated;

        public string Path;

        public string Name;

        public string Guid;

        /// <summary>
        /// With Ignore, a null string id is left out of the serialized JSON.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string NameStringId;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CommentStringId;

        public bool Denied;

        /// <summary>
        /// Nullable, so there are three states: null is omitted from JSON, while false and true are
        /// both written.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? x64;

        public ExecutableAccess()
        {
        }

        /// <summary>
        /// Copies each field; all are strings or value types, so the copy shares no mutable state
        /// with other. A null other throws.
        /// </summary>
        public ExecutableAccess(ExecutableAccess other)
        {
            IsGenerated = other.IsGenerated;
            Path = other.Path;
            Name = other.Name;
            Guid = other.Guid;
            NameStringId = other.NameStringId;
            CommentStringId = other.CommentStringId;
            Denied = other.Denied;
            x64 = other.x64;
        }
    }
}
