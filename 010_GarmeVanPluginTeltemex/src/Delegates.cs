namespace GarmeVan.Plugin.Teltemex
{
	public delegate void TeltemexDataGeneratedEventHandler();

	public delegate void TeltemexDataGeneratedEventHandler<T>(T data);

	public delegate void DataReceivedEventHandler(string line);
}
