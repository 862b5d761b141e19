/*
 * Wraps a Newtonsoft JsonSerializer behind ITextSerializer and reads and writes UTF-8 streams. The
 * constructors fold a contract resolver, an indentation choice and a default-value mode into
 * otherwise fixed settings. Those settings write no type names, omit nulls, leave date-like
 * strings as strings and write enums as camel-case strings. Static factories create one instance
 * per combination of naming style, indentation and default handling on first request, then keep
 * returning it. Each stream method wraps the caller's stream in a writer or reader that leaves the
 * stream open. Deserialization failures raised as JsonSerializationException are rethrown as
 * SerializationException.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Formatting = Newtonsoft.Json.Formatting;

#endregion

namespace Dralevio.Framework.Serialization
{
    public class NewtonsoftJsonTextSerializer : ITextSerializer
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly JsonSerializer _jsonSerializer;

        /// <summary>
        /// Produces compact output. With IgnoreAndPopulate, members equal to their default are left
        /// out when writing and filled with declared defaults when missing on read.
        /// </summary>
        public NewtonsoftJsonTextSerializer(
            IContractResolver contractResolver,
            DefaultValueHandling defaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)
            : this(contractResolver, false, defaultValueHandling)
        {

        }

        /// <summary>
        /// TypeNameHandling.None means no $type metadata is written or honoured.
        /// DateParseHandling.None keeps ISO-looking strings as strings when reading into untyped
        /// targets.
        /// </summary>
        public NewtonsoftJsonTextSerializer(
            IContractResolver   contractResolver,
            bool                pretty,
            DefaultValueHandling defaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)
            : this(
                JsonSerializer.Create(
                    new JsonSerializerSettings
                    {
                        Formatting                   = pretty ? Formatting.Indented : Formatting.None,
                        ContractResolver             = contractResolver,
                        TypeNameHandling             = TypeNameHandling.None,
                        TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                        DefaultValueHandling         = defaultValueHandling,
                        NullValueHandling            = NullValueHandling.Ignore,
                        DateParseHandling            = DateParseHandling.None,
                        Converters = new List<JsonConverter>
                        {
                            new StringEnumConverter {NamingStrategy = new CamelCaseNamingStrategy()}
                        }
                    }))
        {
        }

        /// <summary>
        /// Stores the serializer as given; every setting comes from the caller.
        /// </summary>
        public NewtonsoftJsonTextSerializer(JsonSerializer serializer)
        {
            _jsonSerializer = serializer;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Encoding Encoding = new UTF8Encoding(false);

        #region · Create default serializers ·

        /// <summary>
        /// Caches filled by the factories below. Once stored, an instance is returned by every
        /// later call with the same arguments.
        /// </summary>
        private static         NewtonsoftJsonTextSerializer _standardTextSerializer;
        private static         NewtonsoftJsonTextSerializer _prettyTextSerializer;
        private static         NewtonsoftJsonTextSerializer _standardSimpleTextSerializer;
        private static         NewtonsoftJsonTextSerializer _prettySimpleTextSerializer;
        private static         NewtonsoftJsonTextSerializer _standardSimpleDefaultsTextSerializer;
        private static         NewtonsoftJsonTextSerializer _prettySimpleDefaultsTextSerializer;

        
        /// <summary>
        /// Keeps property names as declared and uses the IgnoreAndPopulate default handling.
        /// </summary>
        public static NewtonsoftJsonTextSerializer CreateDefault(bool pretty = false)
        {
            if (pretty)
            {
                return _prettyTextSerializer ??= new NewtonsoftJsonTextSerializer(
                    new DefaultContractResolver(),
                    true);
            }

            return _standardTextSerializer ??= new NewtonsoftJsonTextSerializer(
                new DefaultContractResolver(),
                false);
        }

        /// <summary>
        /// Camel-cases property names. Passing ignoreDefaultValues false switches to Populate, so
        /// members holding default values are still written. For example, CreateCamelCase(true,
        /// false) returns the cached indented Populate instance.
        /// </summary>
        public static NewtonsoftJsonTextSerializer CreateCamelCase(bool pretty = false, bool ignoreDefaultValues = true)
        {
            if (!ignoreDefaultValues)
            {
                return pretty
                    ? _prettySimpleDefaultsTextSerializer ??= new NewtonsoftJsonTextSerializer(new CamelCasePropertyNamesContractResolver(), true, DefaultValueHandling.Populate)
                    : _standardSimpleDefaultsTextSerializer ??= new NewtonsoftJsonTextSerializer(new CamelCasePropertyNamesContractResolver(), false, DefaultValueHandling.Populate);
            }

            if (pretty)
            {
                return _prettySimpleTextSerializer ??= new NewtonsoftJsonTextSerializer(
                    new CamelCasePropertyNamesContractResolver(),
                    true);
            }

            return _standardSimpleTextSerializer ??= new NewtonsoftJsonTextSerializer(
                new CamelCasePropertyNamesContractResolver(),
                false);
        }
        #endregion

        /// <summary>
        /// leaveOpen is true, so the caller's stream stays usable. Flush moves the JSON writer's
        /// output into the StreamWriter, and disposing the StreamWriter pushes it into the stream.
        /// </summary>
        public void Serialize<TValue>(Stream utf8String, TValue graph)
        {
            using (var textWriter = new StreamWriter(utf8String, Encoding, 1024, true))
            {
                var jsonWriter = new JsonTextWriter(textWriter);
                _jsonSerializer.Serialize(jsonWriter, graph);
                jsonWriter.Flush();
            }
        }

        public TValue Deserialize<TValue>(Stream utf8String)
        {
            // A byte order mark for another encoding overrides UTF-8. Only
            // JsonSerializationException is translated; reader errors from malformed JSON, which
            // Newtonsoft raises as JsonReaderException, propagate unchanged.
            using (var textReader = new StreamReader(utf8String, Encoding, true, 1024, true))
            {
                var jsonReader = new JsonTextReader(textReader);
                try
                {
                    return _jsonSerializer.Deserialize<TValue>(jsonReader);
                }
                catch (JsonSerializationException exception)
                {
                    throw new SerializationException(exception.Message, exception);
                }
            }
        }

        /// <summary>
        /// Deserializing to object yields Newtonsoft's own tree types (JObject, JArray or a
        /// primitive) rather than a typed graph.
        /// </summary>
        public object DeserializeObject(Stream utf8String)
        {
            using (var textReader = new StreamReader(utf8String, Encoding, true, 1024, true))
            {
                var jsonReader = new JsonTextReader(textReader);

                try
                {
                    return _jsonSerializer.Deserialize<object>(jsonReader);
                }
                catch (JsonSerializationException exception)
                {
                    throw new SerializationException(exception.Message, exception);
                }
            }
        }

        /// <summary>
        /// Non-generic form for target types known only at run time, with the same error
        /// translation.
        /// </summary>
        public object Deserialize(Stream utf8String, Type returnType)
        {
            using (var textReader = new StreamReader(utf8String, Encoding, true, 1024, true))
            {
                var jsonReader = new JsonTextReader(textReader);

                try
                {
                    return _jsonSerializer.Deserialize(jsonReader, returnType);
                }
                catch (JsonSerializationException exception)
                {
                    throw new SerializationException(exception.Message, exception);
                }
            }
        }
    }
}
