/*
 * Contract with a single parameterless void callback named OnAddExceptionSerializers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonRPC
{
    public interface IExceptionSerializers
    {
        void OnAddExceptionSerializers();
    }
}
