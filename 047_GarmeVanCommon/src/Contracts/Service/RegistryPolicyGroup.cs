/*
 * Groups policies under one name string id. The copy constructor builds a new RegistryPolicy for
 * each entry, so changes to the copy leave the source group unchanged.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarmeVan.Common.Contracts.Service
{
	public class RegistryPolicyGroup
	{
		public string? NameStringId;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<RegistryPolicy> Policies = new List<RegistryPolicy>();

		public RegistryPolicyGroup()
		{
		}

		public RegistryPolicyGroup(RegistryPolicyGroup other)
		{
			NameStringId = other.NameStringId;

			foreach (var policy in other.Policies)
			{
				Policies.Add(new RegistryPolicy(policy));
			}
		}
	}
}
