/*
 * Progress callback carrying current and total counts plus an extra information object.
 */
namespace GarmeVan.Common.Progress
{
	public delegate void ProgressChangedEventHandler(int current, int total, object extraInformation);
}
