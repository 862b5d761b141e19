/*
 * Holds the bound console logging switch and level read by MachineService's constructor.
 */
using Microsoft.Extensions.Logging;

namespace GarmeVan.Remote.Client;

public class MachineServiceOptions
{
    public const String MachineService = nameof(MachineService);

    public Boolean ConsoleLogging { get; set; }

    public LogLevel ConsoleLogLevel { get; set; }
}
