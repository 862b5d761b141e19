/*
 * Holds a theme's id, colour strings, border radius and an untyped Colors value that can hold any
 * object. Each property only stores and returns its field: BorderRadius starts at 0 and the rest
 * start null.
 */
namespace GarmeVan.Configuration
{
	public class ThemeConfig
	{
		long _borderRadius ;
		object _colors;
		string _fgColor;
		string _highlightColor;
		string _id;
		string _primaryColor;

		public long BorderRadius { get => _borderRadius; set => _borderRadius = value; }
		public object Colors { get => _colors; set => _colors = value; }
		public string ForegroundColor { get => _fgColor; set => _fgColor = value; }
		public string HighlightColor { get => _highlightColor; set => _highlightColor = value; }
		public string Id { get => _id; set => _id = value; }
		public string PrimaryColor { get => _primaryColor; set => _primaryColor = value; }
	}
}
