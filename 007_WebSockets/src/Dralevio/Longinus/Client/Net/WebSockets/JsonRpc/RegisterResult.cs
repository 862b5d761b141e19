/*
 * Holds the registration reply received as JSON and, through CopyTo, moves its values into a
 * RegisterClientCommandResponse. CopyTo does not read Dta, Dtb or Dtc, and it turns Ms into text
 * before storing it. Byte arrays travel as base64 strings in Json.NET.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    [JsonObject]
    public class RegisterResult : ClientCommandResult
    {
        public RegisterResult()
        {
        }

        [JsonProperty( PropertyName = "guid" )]
        public string Guid { get; set; }

        [JsonProperty( PropertyName = "token" )]
        public byte[] Token { get; set; }

        [JsonProperty( PropertyName = "machineName" )]
        public string MachineName { get; set; }

        [JsonProperty( PropertyName = "teamName" )]
        public string TeamName { get; set; }

        [JsonProperty( PropertyName = "machineId" )]
        public int MachineId { get; set; }

        [JsonProperty( PropertyName = "dta" )]
        public byte[] Dta { get; set; }

        /// <summary>
        /// The internal setter still lets Json.NET fill this value, because the property carries a
        /// JsonProperty attribute.
        /// </summary>
        [JsonProperty( PropertyName = "dtb" )]
        public byte[] Dtb { get; internal set; }

        [JsonProperty( PropertyName = "dtc" )]
        public byte[] Dtc { get; internal set; }

        [JsonProperty( PropertyName = "ms" )]
        public byte[] Ms { get; internal set; }

        [JsonProperty( PropertyName = "teamAppRoot" )]
        public string TeamAppRoot { get; set; }

        [JsonProperty( PropertyName = "webServicesPort" )]
        public int WebServicesPort { get; set; }

        [JsonProperty( PropertyName = "webServicesHost" )]
        public string WebServicesHost { get; set; }

        /// <summary>
        /// Guid must hold a valid GUID string: System.Guid.Parse throws on null or malformed input,
        /// and it runs first, so no field of the target is set when it fails.
        /// </summary>
        internal void CopyTo( RegisterClientCommandResponse result )
        {
            result.Guid = System.Guid.Parse( Guid );
            result.RegistrationToken = Token;
            result.MachineId = MachineId;
            result.MachineName = MachineName;
            result.TeamName = TeamName;

            // When Ms is absent, the target's MasterPassword keeps whatever it held. Otherwise the
            // bytes are read as UTF-8 text.
            if ( Ms != null )
            {
                string masterPassword = Encoding.UTF8.GetString( Ms );
                result.MasterPassword = masterPassword;
            }

            result.TeamWebDavAppRoot = TeamAppRoot;
            result.WebServicesHost = WebServicesHost;
            result.WebServicesPort = WebServicesPort;
        }
    }
}
