namespace GarmeVan.HookApplicator
{
	public delegate void InterProcessDllClientCrashedEventHandler(int exitCode);
}
