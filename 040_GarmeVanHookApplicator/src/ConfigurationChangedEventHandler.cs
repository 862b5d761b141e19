namespace GarmeVan.HookApplicator
{
	public delegate void ConfigurationChangedEventHandler(IHookConfiguration configuration);
}
