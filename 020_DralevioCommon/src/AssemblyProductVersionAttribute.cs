using System;

namespace Dralevio.Common
{
	/// <summary>The product version an application assembly belongs to (as "1.2.3.4").</summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
	public sealed class AssemblyProductVersionAttribute : Attribute
	{
		public AssemblyProductVersionAttribute(string as_Version)
		{
			Version = as_Version;
		}

		public string Version { get; }
	}
}
