/*
 * Parameterless callback signature used by the IProgressHandler ShouldCancel event.
 */
namespace GarmeVan.Common.Progress
{
	public delegate void ShouldCancelEventHandler();
}
