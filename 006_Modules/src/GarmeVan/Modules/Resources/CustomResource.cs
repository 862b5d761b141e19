/*
 * Resource with a caller-chosen id that exposes a fixed JSON value through its RPC-marked Data
 * property.
 */
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.Resources;

namespace GarmeVan.Modules.Resources
{
    public class CustomResource : Resource
    {
        public CustomResource(string id, JToken data) : base(id)
        {
            this.data = data;
        }

        [RPC()]
        public JToken Data { get => data; }

        private readonly JToken data;
    }
}
