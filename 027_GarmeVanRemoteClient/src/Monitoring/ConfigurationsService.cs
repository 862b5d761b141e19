/*
 * Reads and replaces the config file named "Default" through IConfigFileManager, moving its raw
 * bytes across gRPC as a Base64 string in both directions.
 */
using Grpc.Core;
using Dralevio.Configuration.ConfigFile;
using GarmeVan.Remote.Client.Grpc.Configurations;

namespace GarmeVan.Remote.Client.Monitoring;

public class ConfigurationsService : Configurations.ConfigurationsBase
{
    private readonly IConfigFileManager configFileManager;

    public ConfigurationsService
    (
        IConfigFileManager configFileManager) 
    {
        this.configFileManager = configFileManager;
    }

    public override Task<GetDefaultResponse> GetDefault(GetDefaultRequest request, ServerCallContext context)
    {
        // The whole file is read into memory and then Base64-encoded as one block.
        string dataAsBase64String = Convert.ToBase64String(configFileManager.GetConfigFile("Default").ReadFile());
        return Task.FromResult(new GetDefaultResponse { DataAsBase64String = dataAsBase64String });
    }

    public override Task<SetDefaultResponse> SetDefault(SetDefaultRequest request, ServerCallContext context)
    {
        // Text that is not valid Base64 throws FormatException here, before anything is written.
        byte[] data = Convert.FromBase64String(request.DataAsBase64String);
        configFileManager.GetConfigFile("Default").WriteNewFile(data);
        return Task.FromResult(new SetDefaultResponse());
    }
}
