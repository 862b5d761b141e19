/*
 * Carries the source and destination paths of one copy or move progress report.
 */
namespace GarmeVan.Common.FileSystem
{
    public class CopyMoveProgressInformation
    {
        public string From { get; set; }
        public string To { get; set; }
    }
}
