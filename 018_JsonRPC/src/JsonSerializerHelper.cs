/*
 * Builds the shared Json.NET configuration. Property names are camel-cased, even names set by
 * attributes, while dictionary keys keep their case. Enums are written as camel-cased strings, and
 * integers are still accepted when reading. Exception and culture converters are added.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace JsonRPC
{
    public static class JsonSerializerHelper
    {
        static JsonSerializerHelper()
        {
            DefaultSerializerSettings = CreateNewSerializerSettings();
            // DefaultSerializer gets its own new settings object, not the
            // DefaultSerializerSettings instance, so changing that property later does not affect
            // it.
            DefaultSerializer = CreateNew();
        }

        public static JsonSerializer DefaultSerializer { get; private set; }
        public static JsonSerializerSettings DefaultSerializerSettings { get; private set; }

        /// <summary>
        /// With a null argument each call builds fresh default settings, so every serializer
        /// returned is independent.
        /// </summary>
        public static JsonSerializer CreateNew(JsonSerializerSettings serializerSettings = null) => JsonSerializer.Create(serializerSettings ?? CreateNewSerializerSettings());

        public static JsonSerializerSettings CreateNewSerializerSettings() =>
            new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy
                    {
                        ProcessDictionaryKeys = false,
                        OverrideSpecifiedNames = true,
                    },
                },
                Converters = new List<JsonConverter>
                {
                    new Converters.ExceptionConverter(),
                    new Converters.CultureInfoConverter(),
                    new StringEnumConverter(new CamelCaseNamingStrategy(), true),
                },
            };
    }
}
