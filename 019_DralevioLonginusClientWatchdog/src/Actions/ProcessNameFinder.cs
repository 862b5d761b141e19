/*
 * Finds a process by name wildcard, optionally limited to one session, by handing both values to
 * the injected IProcessHelper. The wildcard comes either from a constructor or from LoadArguments.
 * The single-argument constructor leaves it null until LoadArguments runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft;
using GarmeVan.Remote.Client;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class ProcessNameFinder : IProcessFinder
    {
        private string processNameWildcard;
        private int? sessionId;
        private readonly IProcessHelper processHelper;

        public ProcessNameFinder(IProcessHelper processHelper)
        {
            Requires.NotNull(processHelper, nameof(processHelper));
            this.processHelper = processHelper;
        }

        public ProcessNameFinder(IProcessHelper processHelper, string processNameWildcard)
            : this(processHelper, processNameWildcard, null)
        {
        }
        
        public ProcessNameFinder(IProcessHelper processHelper, string processNameWildcard, int? sessionId)
        {
            Requires.NotNullOrEmpty(processNameWildcard, nameof(processNameWildcard));
            Requires.NotNull(processHelper, nameof(processHelper));

            this.processHelper = processHelper;
            this.sessionId = sessionId;
            this.processNameWildcard = processNameWildcard;
        }
    
        public Process Find()
        {
            return processHelper.FindProcessByName(sessionId, processNameWildcard);
        }
        
        /// <summary>
        /// Requires the ProcessNameWildcard key. SessionID is optional and must parse as an
        /// integer; when it is absent, the session id already held from a constructor or an earlier
        /// call is kept.
        /// </summary>
        public void LoadArguments(IDictionary<string, string> arguments)
        {
            Requires.NotNull(arguments, nameof(arguments));
            if (!arguments.TryGetValue("ProcessNameWildcard", out var processName))
            {
                throw new ArgumentException("\"ProcessNameWildcard\" has to be set.");
            }

            if (arguments.TryGetValue("SessionID", out var sessionIdString))
            {
                if (!int.TryParse(sessionIdString, out var parsedId))
                {
                    throw new ArgumentException($"Could not parse argument \"SessionID\" as integer. Argument was: {sessionIdString}");
                }
                sessionId = parsedId;
            }
            // Both fields change only after every check has passed, so a call that throws leaves
            // the finder as it was.
            processNameWildcard = processName;
        }
    }
}
