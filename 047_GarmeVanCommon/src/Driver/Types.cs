/*
 * Values mirror the Windows I/O control code transfer method and access constants.
 */
namespace GarmeVan.Common.Driver
{
	public enum Method
	{
		METHOD_BUFFERED = 0,
		METHOD_IN_DIRECT = 1,
		METHOD_OUT_DIRECT = 2,
		METHOD_NEITHER = 3,
	}

	public enum FileAccess
	{
		FILE_ANY_ACCESS = 0,
		FILE_READ_ACCESS = 1,
		FILE_WRITE_ACCESS = 2,
	}
}
