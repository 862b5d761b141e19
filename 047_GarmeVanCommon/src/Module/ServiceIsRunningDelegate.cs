/*
 * Callback signature receiving the name of a service as a string.
 */
namespace GarmeVan.Common.Module
{
	public delegate void ServiceIsRunningDelegate(string serviceName);
}
