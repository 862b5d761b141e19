/*
 * Shortcut extensions that turn objects into JSON text and back using the shared default
 * serializer. A null input yields null, or the type's default, without reaching the serializer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Dralevio.Framework.Serialization
{
    public static class JsonExtension
    {
        public static string ToJson(this object toSerialize)
        {
            return toSerialize == null ? null : NewtonsoftJsonTextSerializer.CreateDefault().Serialize(toSerialize);
        }

        public static T FromJson<T>(this string content)
        {
            return content == null ? default : NewtonsoftJsonTextSerializer.CreateDefault().Deserialize<T>(content);
        }
    }
}
