/*
 * Carries the path of one enumerate or delete progress report.
 */
namespace GarmeVan.Common.FileSystem
{
    public class EnumerateDeleteProgressInformation
    {
        public string Path { get; set; }
    }
}
