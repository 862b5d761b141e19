/*
 * Progress callback carrying text plus current and maximum progress as floats.
 */
namespace GarmeVan.Common.Module
{
	public delegate void ReportServiceProgressDelegate(string text, float progress, float maxProgress);
}
