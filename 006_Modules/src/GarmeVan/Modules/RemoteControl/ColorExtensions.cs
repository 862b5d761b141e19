namespace GarmeVan.Modules
{
    public static class ColorExtensions
    {
        /// <summary>The same ARGB colour as a System.Drawing colour (QR code rendering).</summary>
        public static System.Drawing.Color ToColor(this System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
