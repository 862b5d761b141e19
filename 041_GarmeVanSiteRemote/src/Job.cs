/*
 * Describes one polled job: its identifier, method name and string parameters.
 */
using System.Collections.Generic;

namespace GarmeVan.SiteRemote
{
    public class Job
    {
        public string Id { get; set; }
        public string Method { get; set; }
        public Dictionary<string, string> Params { get; set; }
    }
}
