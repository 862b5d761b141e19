/*
 * Contract for the bootstrap host: the screensaver and content sub-services, lifecycle signals,
 * configuration, the start page, blackboard reads and logging.
 */
using GarmeVan.Common.Contracts.Logger;

namespace GarmeVan.Content {
    public interface IBootstrapService {
        IScreensaverService ScreenSaver { get; }
        IGarmeVanContentService GarmeVan { get; }
        void Pong();
        void TriggerReady(object options);
        void GarmeVanRestart();
        void TriggerUpdatePending();
        IConfiguration GetConfiguration();
        void SetStartpage(string url);
        object GetAllBlackboardEntries(string path);
        void Log(LogLevel level, string facility, LogType type, string message);
    }
}
