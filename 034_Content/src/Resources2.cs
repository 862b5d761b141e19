[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0" )]
[System.Diagnostics.DebuggerNonUserCode()]
internal sealed class Resources2
{
	private static System.Resources.ResourceManager resourceManager;
	private static System.Globalization.CultureInfo resourceCulture;
	internal static System.Resources.ResourceManager GetResourceManager()
	{
		if ( resourceManager == null )
		{
			resourceManager = new System.Resources.ResourceManager(EmbeddedStrings.Lookup(-1726071306), typeof(Resources2).Assembly);

		}
		return Resources2.resourceManager;

	}

	internal static System.Globalization.CultureInfo GetResourceCulture()
	{
		return Resources2.resourceCulture;

	}

	internal static void SetResourceCulture(System.Globalization.CultureInfo culture)
	{
		Resources2.resourceCulture = culture;

	}

	internal static byte[] GetResourceBytes()
	{
		return (byte[])Resources2.GetResourceManager().GetObject(EmbeddedStrings.Lookup(-1726071315), Resources2.resourceCulture);

	}

}
