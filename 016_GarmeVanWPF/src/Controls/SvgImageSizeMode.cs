namespace GarmeVan.WPF.Controls
{
	/// <summary>How an SVG is sized: None and RealSize keep its view box size, Fill stretches it, KeepAspectRatio fits it centred.</summary>
	public enum SvgImageSizeMode
	{
		None,
		Fill,
		KeepAspectRatio,
		RealSize
	}
}
