/*
 * One registry key with its list of values. Copying builds a new RegistryKeyValue for every value.
 */
using System.Collections.Generic;

namespace GarmeVan.Common.Contracts.Service
{
	public class RegistryValues
	{
		public string? Key;

		public List<RegistryKeyValue> Values = new List<RegistryKeyValue>();

		public RegistryValues()
		{
		}

		public RegistryValues(RegistryValues other)
		{
			Key = other.Key;

			foreach (var value in other.Values)
			{
				Values.Add(new RegistryKeyValue(value));
			}
		}
	}
}
