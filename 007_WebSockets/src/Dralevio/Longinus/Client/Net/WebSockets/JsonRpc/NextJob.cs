/*
 * Holds a job handed to the client over JSON-RPC: a job id, a command name and string arguments,
 * each mapped to the camel-case JSON name in its attribute.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    [JsonObject]
    public class NextJob
    {
        private string _command;
        private string _jobId;
        private IDictionary<string, string> _arguments;

        [JsonProperty( PropertyName = "command" )]
        public string Command
        {
            get { return _command; }
            set { _command = value; }
        }

        [JsonProperty( PropertyName = "jobId" )]
        public string JobId
        {
            get { return _jobId; }
            set { _jobId = value; }
        }

        [JsonProperty( PropertyName = "arguments" )]
        public IDictionary<string, string> Arguments
        {
            get { return _arguments; }
            set { _arguments = value; }
        }

        public override string ToString()
        {
            // Produces "<JobId> <Command>" for logging; a null part becomes an empty string, so
            // only the space is left.
            return JobId + " " + Command;
        }
    }
}
