/*
 * Progress callback for applying security settings, reporting a message, the current and maximum
 * step, and whether it is an error.
 */
namespace GarmeVan.Common.Contracts.Service
{
    public delegate void ApplySecuritySettingsAuditEventHandler(string message, int currentProgress, int maxProgress, bool isError);
}
