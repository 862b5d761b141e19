using System.Reflection;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class LocalizedResources
{
	private static System.Resources.ResourceManager resourceManager;

	private static System.Globalization.CultureInfo resourceCulture;

	internal LocalizedResources()
	{
	}

	internal static System.Resources.ResourceManager GetResourceManager()
	{
		if ((LocalizedResources.resourceManager == null))
		{
			System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Dralevio.Longinus.Client.Net.WebSockets.Client.Resources", typeof(LocalizedResources).Assembly);
			LocalizedResources.resourceManager = temp;
		}
		return LocalizedResources.resourceManager;
	}

	internal static System.Globalization.CultureInfo GetResourceCulture()
	{
		return LocalizedResources.resourceCulture;
	}

	internal static void SetResourceCulture(System.Globalization.CultureInfo culture)
	{
		LocalizedResources.resourceCulture = culture;
	}

	internal static byte[] GetBinaryResource()
	{
		return ((byte[])(LocalizedResources.GetResourceManager().GetObject("SaveScreenshotJob_png", LocalizedResources.resourceCulture)));
	}
}
