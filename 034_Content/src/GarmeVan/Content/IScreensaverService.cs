/*
 * Reports whether the screensaver is currently running.
 */
namespace GarmeVan.Content {
    public interface IScreensaverService {
        bool IsScreenSaverRunning();
    }
}
