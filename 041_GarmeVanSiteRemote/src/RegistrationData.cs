/*
 * Turns a GetRegistrationDataResponse into a read-only snapshot, reading server-specific fields
 * only when the response says the machine is registered and using defaults otherwise.
 */
using System;
using GarmeVan.Remote.Client.Grpc.Registration;

namespace GarmeVan.SiteRemote
{
    public sealed class RegistrationData
    {
        public RegistrationData(GetRegistrationDataResponse data)
        {
            IsRegistered = data.IsRegistered;
            // Server is read only when registered, so an unregistered response need not carry one.
            ServerName = data.IsRegistered ? data.Server.HostOrIpAddress : null;
            // Unregistered machines get the base64 encoding of an empty byte array rather than
            // null.
            RegistrationToken = data.IsRegistered ? data.RegistrationTokenBase64 : Convert.ToBase64String(Array.Empty<byte>()); 
            // Guid.Parse throws if a registered response holds a malformed GUID; unregistered
            // gives Guid.Empty.
            MachineGuid = data.IsRegistered ? Guid.Parse(data.MachineGuid) : default;
            // Copied whether or not the machine is registered.
            WebServicePort = data.WebServicesPort;
            Port = data.IsRegistered ? data.Server.Port : 0;
            // Null names become empty strings, so these properties are never null.
            MachineName = data.MachineName ?? string.Empty;
            TeamName = data.TeamName ?? string.Empty;
            TeamAppRoot = data.TeamApplicationRoot ?? string.Empty;
            ValidateServerCertificate = data.IsRegistered && data.Server.ValidateServerCertificate;
        }

        public bool IsRegistered { get; }
        public Guid MachineGuid { get; }
        public string MachineName { get; }
        public int Port { get; }
        public string RegistrationToken { get; }
        public string ServerName { get; }
        public string TeamAppRoot { get; }

        [Obsolete("TeamName provided by RegistrationData may not be up to date.")]
        public string TeamName { get; }

        public int WebServicePort { get; }
        public bool ValidateServerCertificate { get; }
    }
}
