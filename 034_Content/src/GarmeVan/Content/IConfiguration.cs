/*
 * Read-only settings for the remote endpoint, content folder, machine identity, app root and
 * certificate validation.
 */
namespace GarmeVan.Content
{
    public interface IConfiguration
    {
        string RemoteUrl { get; }
        string ContentFilesFolder { get; }
        string MachineGuid { get; }
        string MachineToken { get; }
        string TeamAppRoot { get; }
        bool ValidateServerCertificate { get; }
    }
}
