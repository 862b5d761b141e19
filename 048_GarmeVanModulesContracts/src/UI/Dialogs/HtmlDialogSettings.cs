// ReSharper disable RedundantDefaultMemberInitializer

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    /// <summary>
    /// Describes an HTML dialog window. Size and position are nullable so that an unset value can
    /// be told apart from zero.
    /// </summary>
    public class HtmlDialogSettings
    {
        public string BindToSession = null;
        /// <summary>
        /// Closable, Focusable and KeepInTaskbar default to true, and the other flags default to
        /// false.
        /// </summary>
        public bool Closable = true;
        public bool Focusable = true;
        public int? Height;
        public bool HideHeader;
        public bool HideNonClientArea;
        public bool KeepInTaskbar = true;
        public int? Left;
        public bool Maximizable;
        public bool Minimizable;
        public bool Resizable;
        public string Title = string.Empty;
        public bool TopMost;
        public string Url;
        public int? Width;
        public int? Top;
    }
}
