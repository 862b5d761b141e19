/// <summary>The local package configuration that <see cref="FileConfigurationProvider"/> reads and writes as JSON.</summary>
internal sealed class PackageConfig
{
    public string RemoteUrl { get; set; }

    public string ContentFilesFolder { get; set; }
}
