using System.Linq;

namespace GarmeVan.VirtualKeyboard
{
    /// <summary>
    /// A virtual keyboard layout as read from its JSON file: the rows shown when expanded and when collapsed.
    /// Rows and keys name the views, modes and pages they belong to; none named means all.
    /// </summary>
    public class VirtualKeyboardLayout
    {
        public RowLayout[] Expanded { get; set; } = new RowLayout[0];

        public RowLayout[] Collapsed { get; set; } = new RowLayout[0];

        /// <summary>The view shown for each keyboard mode (006 VirtualKeyboardViewModel); modes without one show <see cref="DefaultView"/>.</summary>
        public ModeViewMapping[] ModeToViewMapping { get; set; } = new ModeViewMapping[0];

        public string DefaultView { get; set; }

        public class ModeViewMapping
        {
            public KeyboardMode[] Modes { get; set; } = new KeyboardMode[0];

            public string View { get; set; }
        }

        public abstract class LayoutElement
        {
            public string[] Views { get; set; }

            public KeyboardMode[] Modes { get; set; }

            public int[] PageIndices { get; set; }

            public bool IsRelevant(string view, KeyboardMode mode, int pageIndex)
            {
                return (Views == null || Views.Length == 0 || Views.Contains(view))
                    && (Modes == null || Modes.Length == 0 || Modes.Contains(mode))
                    && (PageIndices == null || PageIndices.Length == 0 || PageIndices.Contains(pageIndex));
            }
        }

        public class RowLayout : LayoutElement
        {
            public KeyLayoutDefinition[] Keys { get; set; } = new KeyLayoutDefinition[0];
        }

        public class KeyLayoutDefinition : LayoutElement
        {
            public string Label { get; set; }
            public string Text { get; set; }
            public int? VirtualKeyCode { get; set; }
            public int? ScanCode { get; set; }
            public float? Width { get; set; }
            public float? WpfWidth { get; set; }
            public float? Height { get; set; }
            public bool HideShiftCase { get; set; }
            public bool HideAltCase { get; set; }
            public bool HideAltShiftCase { get; set; }
            public bool DisplayUpperCase { get; set; }
            public KeyboardMode? JumpToMode { get; set; }
            public string JumpToView { get; set; }
            public int? JumpToPageIndex { get; set; }

            public float GetWpfWidth() => WpfWidth ?? Width ?? 1.0f;
        }
    }
}
