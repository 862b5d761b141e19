using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Watchdog
{
    public interface IActionConfiguration
    {
        /// <summary>
        /// The unique id of the action.
        /// </summary>
        string ActionId { get; }
        /// <summary>
        /// The alias of the action.
        /// </summary>
        string ActionAlias { get; }
        /// <summary>
        /// The actions arguments.
        /// </summary>
        IDictionary<string, string> Arguments { get; }
        /// <summary>
        /// The actions sub actions.
        /// </summary>
        IEnumerable<IActionConfiguration> SubActions { get; }
    }
}
