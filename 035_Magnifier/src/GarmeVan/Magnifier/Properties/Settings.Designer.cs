using System.CodeDom.Compiler;
using System.Configuration;

namespace GarmeVan.Magnifier.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings settings = (Settings)Synchronized(new Settings());

        public static Settings Default => settings;
    }
}
