/*
 * Event data holding a new job's name and its own copy of the job arguments.
 */
namespace Dralevio.Longinus.Client.Net
{
    using System;
    using System.Collections.Generic;

    public class NewJobArgs : EventArgs
    {
        public NewJobArgs(string name, IDictionary<string, string> arguments)
        {
            this.Name = name;

            // The copy has case-insensitive keys, so a null map gives an empty dictionary and
            // source keys that differ only by case make the constructor throw.
            if(arguments != null)
                this.Arguments = new Dictionary<string, string>(arguments, StringComparer.OrdinalIgnoreCase);
            else
                this.Arguments = new Dictionary<string, string>(0);
        }

        public IDictionary<string, string> Arguments { get; private set; }

        public string Name { get; private set; }
    }
}
