/*
 * Builds a browser tab for a kiosk browser. The tab type comes from the settings' engine, and a
 * Default engine is first filled in from the GarmeVan configuration. DryIoc then constructs that
 * type with the given settings and browser injected, and resolves any other constructor arguments
 * from the container.
 */
using System;
using DryIoc;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Browsers;

internal static class BrowserTabFactory
{
    public static ITab Create(
        BrowserTabCreateSettings settings,
        KioskBrowser browser,
        IContainer container)
    {
        var type = GetTabType(settings, container);

        return (ITab)container.New(
            type,
            Made.Of(parameters:
                Parameters
                    .Type<BrowserTabCreateSettings>(Parameters.Of.Type<KioskBrowser>(_ => browser),
                        _ => settings)),
            RegistrySharing.CloneButKeepCache);
    }

    private static Type GetTabType(BrowserTabCreateSettings settings, IContainer container)
    {
        // This must run before the switch because it rewrites settings.Engine in place. A Default
        // engine becomes the configured one, and the caller's settings object keeps that change.
        ApplyDefaultEngine(settings, container);
        return settings.Engine switch
        {
            BrowserTabEngine.Edge => typeof(WebViewTab),
            _ => throw new NotImplementedException(),
        };
    }

    private static void ApplyDefaultEngine(BrowserTabCreateSettings settings, IContainer container)
    {
        if (settings.Engine != BrowserTabEngine.Default)
        {
            return;
        }

        var garmeVanConfig = container.Resolve<GarmeVanConfig>();
        settings.Engine = garmeVanConfig.System.Browser.Engine switch
        {
            BrowserEngineType.Edge => BrowserTabEngine.Edge,
            _ => throw new NotImplementedException(),
        };
    }
}
