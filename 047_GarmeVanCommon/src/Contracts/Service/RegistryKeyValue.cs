/*
 * Describes one registry value and the data to write for it when its policy is enabled or
 * disabled, kept as raw JSON tokens.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Common.Contracts.Service
{
	public class RegistryKeyValue
	{
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(PassThroughJsonConverter))]
		public JToken? DisabledValue;

		public string? Key;

		public RegistryKeyValueType Type;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(PassThroughJsonConverter))]
		public JToken? EnabledValue = 1;

		public RegistryKeyValue()
		{
		}

		/// <summary>
		/// Deep-clones both tokens so the copy shares no JSON nodes with the source.
		/// </summary>
		public RegistryKeyValue(RegistryKeyValue other)
		{
			EnabledValue = other.EnabledValue?.DeepClone();
			DisabledValue = other.DisabledValue?.DeepClone();
			Key = other.Key;
			Type = other.Type;
		}
	}
}
