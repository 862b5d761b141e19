/*
 * Names integer priority values for session cleanup handlers: User is 0, and every other name is
 * negative, down to -7.
 */
namespace GarmeVan.Modules.Contracts.Sessions
{
    public enum WellKnownCleanupHandlerPriorities
    {
        User = 0,

        Internal = -1,

        GenericApplication = -2,

        GenericBrowser = -3,

        GenericBrowserCache = -4,
        
        /// <summary>
        /// LowestGeneric shares -4 with GenericBrowserCache and DefaultPersonalCertificatesClear,
        /// so these names compare equal and cannot be told apart by value.
        /// </summary>
        LowestGeneric = -4,

        DefaultContentSection = -1,

        DefaultDownloadsClear = -5,

        DefaultPersonalCertificatesClear = -4,

        DefaultPrintQueueClear = -5,

        DefaultCloseProcesses = -5,

        DefaultAdditionalCleanup = -5,

        SystemOtherSessions = -5,

        SystemRuntimeScriptCore = -6,

        SystemRuntimeScriptProcess = -7
    }
}
