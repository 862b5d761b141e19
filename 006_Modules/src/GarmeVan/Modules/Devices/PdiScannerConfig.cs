namespace GarmeVan.Modules.Devices;

public class PdiScannerConfig : HardwareDeviceConfig
{
    private string _imprintImageFilePath;
    private int _responseTimeoutInMilliseconds = 10000;

    public string ImprintImageFilePath { get => _imprintImageFilePath; set => _imprintImageFilePath = value; }

    // Zeitüberschreitung für die Wartezeit auf die Antwort vom PDI-Scanner (Default ist 10 Sekunden)
    public int ResponseTimeoutInMilliseconds { get => _responseTimeoutInMilliseconds; set => _responseTimeoutInMilliseconds = value; }
}
