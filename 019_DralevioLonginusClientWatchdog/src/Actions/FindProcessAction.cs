/*
 * Adds a running process to the owning rule's process list when a pluggable finder locates one,
 * and reports whether the rule now tracks any process. The finder is supplied through Initialize,
 * either by the static factory helpers, which pass a ready-made finder and no arguments, or from a
 * configuration dictionary whose "FinderType" entry names a type that is created by reflection. A
 * found process whose Id the rule already tracks is disposed instead of being added a second time.
 */
using NLog;
using GarmeVan.Remote.Client;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class FindProcessAction : k_ActionBase
    {
        private static readonly Logger Log = LogManager.GetLogger("Watchdog.FindProcess");

        public static string ActionId = "FindProcess";

        /// <summary>
        /// Set only by Initialize; Execute calls it without a null check, so calling Execute first
        /// fails inside the try block and is only logged.
        /// </summary>
        private IProcessFinder processFinder;

        private readonly IProcessHelper processHelper;

        /// <summary>
        /// The helper is stored only for the dictionary-based Initialize, which hands it to the
        /// reflected finder's constructor.
        /// </summary>
        public FindProcessAction(IProcessHelper processHelper = null)
        {
            this.processHelper = processHelper;
        }

        //
        // Creation related
        //

        public static FindProcessAction CreateForProcessName(IProcessHelper processHelper, string processNameWildcard)
        {
            // Built with the parameterless constructor, so the instance keeps a null helper; the
            // finder receives the helper directly instead.
            var instance = new FindProcessAction();
            // Null arguments make Initialize skip LoadArguments, so the finder keeps the values
            // given to its constructor.
            instance.Initialize( null, new ProcessNameFinder(processHelper, processNameWildcard));
            return instance;
        }

        public static FindProcessAction CreateForProcessExecutable(IProcessHelper processHelper, string processExecutablePath)
        {
            Microsoft.Requires.NotNull(processHelper, "processHelper");
            Microsoft.Requires.NotNullOrEmpty(processExecutablePath, "processExecutablePath");

            var instance = new FindProcessAction();
            instance.Initialize(null, new ProcessExecutableFinder(processHelper, processExecutablePath));
            return instance;
        }

        public static FindProcessAction CreateForProcessExecutable(IProcessHelper processHelper, string processExecutablePath, string arguments)
        {
            Microsoft.Requires.NotNull(processHelper, "processHelper");
            Microsoft.Requires.NotNullOrEmpty(processExecutablePath, "processExecutablePath");

            var instance = new FindProcessAction();
            instance.Initialize(null, new ProcessExecutableFinder(processHelper, processExecutablePath, arguments));
            return instance;
        }

        //
        // Overrides from class k_ActionBase
        //

        public override bool Execute()
        {
            Process proc = null;
            try
            {
                proc = processFinder.Find();
                if (proc != null)
                {
                    // Duplicates are detected by process Id, because a fresh Find returns a new
                    // Process object even for a process the rule already holds.
                    if (!Array.Exists(Rule.Processes, (proc_) => proc_.Id == proc.Id))
                    {
                        Rule.AddProcess(proc);
                        Log.Trace("Did find a new process for '{2}': Process {0}({1}) is added to the rules process list.", proc.ProcessName, proc.Id, SafeRuleName);
                        proc = null; // preventing disposal in the finally block
                    }
                }
            }
            catch (Exception ex)
            {
                // Finder failures are swallowed and logged at trace level; the result still
                // reflects processes the rule already holds.
                Log.Trace( ex, "Failed to find a new process for '{0}'. Exception: {1}", SafeRuleName, ex.Message );
            }
            finally
            {
                // Only a found process that was already tracked reaches this point, so the rule's
                // own instance for that Id stays undisposed.
                if (proc != null)
                    proc.Dispose();
            }
            // True whenever the rule holds any process, including ones added by earlier calls,
            // even if this call found nothing.
            return (Rule.ProcessCount > 0);
        }

        public override void Initialize(IDictionary<string, string> arguments)
        {

            // Starting with the provided type we create the passing instance.
            string finderTypeAsString;
            if (!arguments.TryGetValue("FinderType", out finderTypeAsString)) {
                throw new ArgumentException("\"FinderType\" has to be set.");
            }

            // Passing true makes an unresolvable type name throw here instead of returning null.
            var finderType = Type.GetType(finderTypeAsString, true);
            // The named type must implement IProcessFinder and have a public constructor taking
            // the helper, as ProcessExecutableFinder does.
            var iProcessFinderInstance = (IProcessFinder)Activator.CreateInstance(finderType, processHelper);

            // The full dictionary is passed on so the new finder can read its own keys in
            // LoadArguments.
            Initialize(arguments, iProcessFinderInstance);
        }

        public void Initialize(IDictionary<string, string> arguments, IProcessFinder processFinder)
        {

            Microsoft.Requires.NotNull(processFinder, "processFinder");

            //
            // Initialize the base class
            base.Initialize(arguments);

            //
            // Load into object
            this.processFinder = processFinder;
            // Skipped for the factory helpers, whose finders were configured through their
            // constructors.
            if (arguments != null) {
                this.processFinder.LoadArguments(arguments);
            }

            //
            // Set initialization status to done
            IsInitialized = true;
        }
    } // class FindProcessAction
} // namespace Dralevio.Longinus.Client.Watchdog.Actions
