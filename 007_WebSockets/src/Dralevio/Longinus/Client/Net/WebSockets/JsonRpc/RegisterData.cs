/*
 * Carries the values a client sends when it registers: display name, folder path, client version,
 * time zone, postal location, phone, licensed features, notes, and how an existing name is
 * handled. The constructor fills every property except Data. Each property is serialized under the
 * camel-case name in its attribute.
 */
using System;
using Newtonsoft.Json;
using Dralevio.Common;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Net;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    [JsonObject] 
    internal class RegisterData
    {
        public RegisterData(
                string displayName,
                string folderPath,
                Version clientVersion,
                TimeZoneInfo timeZone,
                PostalAddress location,
                string phone,
                ClientProductFeatures licensedFeatures,
                string registrationNotes,
                e_AddMachineBehaviour existingNameBehaviour )
        {
            DisplayName = displayName;
            FolderPath = folderPath;
            ClientVersion = clientVersion;
            TimeZone = timeZone;
            Location = location;
            Phone = phone;
            LicensedFeatures = licensedFeatures;
            RegistrationNotes = registrationNotes;
            ExistingNameBehaviour = existingNameBehaviour;
        }

        /// <summary>
        /// Listed first among the properties, so it is written first in the JSON, although the
        /// constructor takes it last.
        /// </summary>
        [JsonProperty( PropertyName = "existingNameBehaviour" )]
        public e_AddMachineBehaviour ExistingNameBehaviour { get; set; }

        [JsonProperty( PropertyName = "displayName" )]
        public string DisplayName { get; set; }

        [JsonProperty( PropertyName = "folderPath" )]
        public string FolderPath { get; set; }

        [JsonProperty( PropertyName = "location" )]
        public PostalAddress Location { get; set; }

        [JsonProperty( PropertyName = "timeZone" )]
        public TimeZoneInfo TimeZone { get; set; }

        [JsonProperty( PropertyName = "registrationNotes" )]
        public string RegistrationNotes { get; set; }

        [JsonProperty( PropertyName = "clientVersion" )]
        public Version ClientVersion { get; set; }

        [JsonProperty( PropertyName = "licensedFeatures" )]
        public ClientProductFeatures LicensedFeatures { get; set; }

        [JsonProperty( PropertyName = "phone" )]
        public string Phone { get; set; }

        /// <summary>
        /// Left null by the constructor, so it is serialized as null unless it is assigned
        /// afterwards.
        /// </summary>
        [JsonProperty( PropertyName = "data" )]
        public string Data { get; set; }
    }
}
