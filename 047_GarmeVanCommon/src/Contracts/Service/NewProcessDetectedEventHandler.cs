/*
 * Callback signature receiving the ProcessInfo of a newly detected process.
 */
namespace GarmeVan.Common.Contracts.Service
{
	public delegate void NewProcessDetectedEventHandler(ProcessInfo processInfo);
}
