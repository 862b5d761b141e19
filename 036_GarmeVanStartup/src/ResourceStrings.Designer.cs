using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ResourceStrings
{
	private static ResourceManager resourceMan;

	private static CultureInfo resourceCulture;

	internal static ResourceManager GetResourceManager()
	{
		if (ResourceStrings.resourceMan == null)
		{
			ResourceStrings.resourceMan = new ResourceManager("GarmeVan.Startup.Properties.Resources", typeof(ResourceStrings).Assembly);
		}
		return ResourceStrings.resourceMan;
	}

	internal static CultureInfo GetResourceCulture()
	{
		return ResourceStrings.resourceCulture;
	}

	internal static void SetResourceCulture(CultureInfo value)
	{
		ResourceStrings.resourceCulture = value;
	}
}
