/*
 * One text item for an imprinter with its offset. By default the text is oriented at 90 degrees,
 * the horizontal offset is measured from the trailing edge, and the imprint direction is forward.
 */
using GarmeVan.Modules.Devices.Native;

namespace GarmeVan.Modules.Devices
{
	public class ImprintEntry
	{
		public string Text { get; set; }
		public int Offset { get; set; }
		public pd_imprinter_text_orientations TextOrientation { get; set; } = pd_imprinter_text_orientations.PD_IMPRINTER_TEXT_ORIENTATION_90;
		public pd_imprinter_horizontal_offset_bases Base { get; set; } = pd_imprinter_horizontal_offset_bases.PD_IMPRINTER_HORIZONTAL_OFFSET_BASE_TRAILING_EDGE;
		public pd_imprint_directions Direction { get; set; } = pd_imprint_directions.PD_IMPRINT_DIRECTION_FORWARD;
	}
}
