/*
 * A single process-wide object shared by code that locks on it.
 */
namespace GarmeVan.Common
{
	public static class GlobalWpfLock
	{
		public static readonly object SyncRoot = new object();
	}
}
