/*
 * Finds a process by executable path, with optional command-line arguments and an optional session
 * id, by delegating to the process helper. Values come either from the constructors or from
 * LoadArguments, which FindProcessAction calls with the configuration dictionary. The one-argument
 * constructor, used when the finder is created by reflection, leaves the path null until
 * LoadArguments runs.
 */
using GarmeVan.Remote.Client;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class ProcessExecutableFinder : IProcessFinder
    {
        private readonly IProcessHelper processHelper;
        string executablePath;
        string arguments;
        /// <summary>
        /// Null unless a constructor or the "SessionID" key sets it; it is passed to the helper
        /// unchanged.
        /// </summary>
        int? sessionId = null;

        public ProcessExecutableFinder(IProcessHelper processHelper)
        {
            this.processHelper = processHelper;
        }

        public ProcessExecutableFinder(IProcessHelper processHelper, string executablePath)
            : this(processHelper, executablePath, null, null)
        {
        }

        public ProcessExecutableFinder(IProcessHelper processHelper, string executablePath, string arguments)
            : this(processHelper, executablePath, arguments, null)
        {
        }

        public ProcessExecutableFinder(IProcessHelper processHelper, string executablePath, string arguments, int? sessionId)
        {
            Microsoft.Requires.NotNull(processHelper, "processHelper");
            // The arguments and session id may be null; an empty path is not rejected here.
            Microsoft.Requires.NotNull(executablePath, "executablePath");
            this.sessionId = sessionId;
            this.arguments = arguments;
            this.executablePath = executablePath;
            this.processHelper = processHelper;
        }

        public Process Find()
        {
            return processHelper.FindProcessByPath(sessionId, executablePath, arguments);
        }

        public void LoadArguments(IDictionary<string, string> arguments)
        {
            Microsoft.Requires.NotNull(arguments, "arguments");
            string valueFromDictionary;
            // A missing "executablePath" key makes Requires.Argument throw before any field
            // changes.
            Microsoft.Requires.Argument(arguments.TryGetValue("executablePath", out valueFromDictionary), "executablePath", "Argument has to be set.");
            string executablePathString = valueFromDictionary;

            // A missing "programArguments" key resets the arguments to null, replacing any
            // constructor value.
            string argumentString = null;
            if (arguments.TryGetValue("programArguments", out valueFromDictionary))
            {
                argumentString = valueFromDictionary;
            }          

            //
            // Set up members
            //
            executablePath = executablePathString;
            this.arguments = argumentString;

            // "SessionID" is applied only when present, so otherwise the earlier value is kept.
            // "7" yields 7, while "abc" throws after the path and arguments have already been
            // replaced.
            if (arguments.TryGetValue("SessionID", out valueFromDictionary))
            {
                int li_SessionID;
                if (!int.TryParse(valueFromDictionary, out li_SessionID))
                {
                    throw new ArgumentException("Could not parse argument \"SessionID\" as integer. Argument was: " + valueFromDictionary);
                }
                sessionId = li_SessionID;
            }

            return;
        }
    }

        
}
