namespace GarmeVan.Common.Colors
{
    public partial class HslColor
    {
        /// <summary>Hue in degrees, saturation and lightness 0..1, as System.Drawing reports them.</summary>
        public HslColor(System.Drawing.Color color)
            : this(color.GetHue(), color.GetSaturation(), color.GetBrightness(), color.A)
        {
        }
    }

    public partial class RgbColor
    {
        public RgbColor(System.Drawing.Color color)
            : this(color.R, color.G, color.B, color.A)
        {
        }

        public RgbColor(RgbColor other)
            : this(other.Red, other.Green, other.Blue, other.Alpha)
        {
        }
    }
}
