/*
 * Gathers the process operations the watchdog needs behind small separate interfaces, each of
 * which can be replaced on its own. Every capability property returns its override when one is set
 * and otherwise falls back to Default, which in turn falls back to the shared
 * DefaultProcessHelper.Instance when no helper was given. The fallback is taken on each read, so
 * changing Default later also changes every capability that has no override.
 */
namespace GarmeVan.Watchdog
{
    public class ProcessHelpers
    {
        /// <summary>
        /// Null here means Default resolves to DefaultProcessHelper.Instance.
        /// </summary>
        private IProcessHelper _defaultHelper = null;
        /// <summary>
        /// Each override field stays null until its property is set, and assigning null again
        /// restores the fallback to Default.
        /// </summary>
        private IProcessHelperHasExited _overrideHelperHasExited = null;
        private IProcessHelperTerminate _overrideHelperTerminate = null;
        private IProcessHelperRegisterOnExited _overrideHelperRegisterOnExited = null;
        private IProcessHelperNewProcessDetected _overrideHelperNewProcessDetected = null;
        private IProcessHelperFindChildProcesses _overrideHelperFindChildProcesses = null;
        private IProcessHelperStartElevatedProcess _overrideHelperStartElevatedProcess = null;
        private IProcessHelperLifetimeLink _overrideHelperLifeTimeLink = null;
        private IProcessHelperGetModulePath _overrideHelperGetModulePath = null;

        public ProcessHelpers(IProcessHelper defaultHelper = null)
        {
            _defaultHelper = defaultHelper;
        }

        #region Properties

        /// <summary>
        /// The ?? fallbacks below compile only because IProcessHelper converts to every capability
        /// interface, so one default object serves all of them.
        /// </summary>
        public IProcessHelper Default { get => _defaultHelper ?? DefaultProcessHelper.Instance; set => _defaultHelper = value; }
        public IProcessHelperHasExited HasExited { get => _overrideHelperHasExited ?? Default; set => _overrideHelperHasExited = value; }
        public IProcessHelperTerminate Terminate { get => _overrideHelperTerminate ?? Default; set => _overrideHelperTerminate = value; }
        public IProcessHelperRegisterOnExited RegisterOnExited { get => _overrideHelperRegisterOnExited ?? Default; set => _overrideHelperRegisterOnExited = value; }
        public IProcessHelperNewProcessDetected NewProcessDetected { get => _overrideHelperNewProcessDetected ?? Default; set => _overrideHelperNewProcessDetected = value; }
        public IProcessHelperFindChildProcesses FindChildProcesses { get => _overrideHelperFindChildProcesses ?? Default; set => _overrideHelperFindChildProcesses = value; }
        public IProcessHelperStartElevatedProcess StartElevatedProcess { get => _overrideHelperStartElevatedProcess ?? Default; set => _overrideHelperStartElevatedProcess = value; }
        public IProcessHelperLifetimeLink LifetimeLink { get => _overrideHelperLifeTimeLink ?? Default; set => _overrideHelperLifeTimeLink = value; }
        public IProcessHelperGetModulePath GetModulePath { get => _overrideHelperGetModulePath ?? Default; set => _overrideHelperGetModulePath = value; }

        #endregion
    }
}
