/*
 * Declares a lookup that returns one Process and takes its settings as string key/value arguments.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public interface IProcessFinder
    {
        Process Find();

        void LoadArguments(IDictionary<string, string> arguments);
    }
}
