using Newtonsoft.Json;

namespace GarmeVan.Common.Contracts.Service
{
	public class DirectoryAccessRight
	{
		public bool IsGenerated;

		/// <summary>
		/// Path of file or folder
		/// </summary>
		public string Path;

		/// <summary>
		/// Apply read access
		/// </summary>
		public bool Read;

		/// <summary>
		/// Apply write access
		/// </summary>
		public bool Write;

		/// <summary>
		/// Apply execute access
		/// </summary>
		public bool Execute;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool? x64;

		public DirectoryAccessRight()
		{
		}

		public DirectoryAccessRight(DirectoryAccessRight other)
		{
			IsGenerated = other.IsGenerated;
			Path = other.Path;
			Read = other.Read;
			Write = other.Write;
			Execute = other.Execute;
			x64 = other.x64;
		}
	}
}
