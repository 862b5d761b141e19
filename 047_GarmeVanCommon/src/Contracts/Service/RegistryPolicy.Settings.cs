/*
 * A named registry policy with an enabled flag and the registry keys it writes. The copy
 * constructor deep-copies each key through RegistryValues, so the copy shares no lists with the
 * source.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarmeVan.Common.Contracts.Service
{
	public class RegistryPolicy
	{
		public bool Enabled;

		public string? Id;

		public string? NameStringId;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<RegistryValues> RegistryKeys = new List<RegistryValues>();

		public RegistryPolicy()
		{
		}

		public RegistryPolicy(RegistryPolicy other)
		{
			Id = other.Id;
			Enabled = other.Enabled;
			NameStringId = other.NameStringId;

			foreach (var policy in other.RegistryKeys)
			{
				RegistryKeys.Add(new RegistryValues(policy));
			}
		}
	}
}
