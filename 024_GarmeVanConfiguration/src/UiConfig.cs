/*
 * Holds user-interface settings as plain properties with no logic, and groups nested setting
 * objects for background, language, main area, taskbar, theme and virtual keyboard.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarmeVan.Configuration
{
    public class UiConfig
    {
        public bool AutoCloseBlockDialogs { get; set; }
        public BackgroundConfig Background { get; set; }
        public Dictionary<string, DialogOverrideConfig> CustomDialogs { get; set; }
        public bool HideMouseCursor { get; set; }
        /// <summary>
        /// Nullable, so a missing value stays null and can be told apart from an explicit false.
        /// </summary>
        public bool? HideMouseCursorWhenIdle { get; set; }
        public LanguageConfig Language { get; set; }
        public AreaConfig MainArea { get; set; }
        public bool PreloadDialogs { get; set; }
        public double Scaling { get; set; }

        public bool ShowSplashScreen { get; set; }

        public bool ShowWaitDialogs { get; set; }
        public TaskbarConfig Taskbar { get; set; }
        public ThemeConfig Theme { get; set; }
        public VirtualKeyboardConfig VirtualKeyboard { get; set; }
    }
}
