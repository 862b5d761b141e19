/*
 * A dialog with a multiline, non-wrapping text box; Result reads and writes the box's text
 * directly.
 */
using System.Windows.Forms;

namespace GarmeVan.ScreenReader.Debug
{
    public sealed partial class TextInputDialog : Form
    {
        public TextInputDialog()
        {
            InitializeComponent();
        }

        public string Result
        {
            get => textInput.Text;
            set => textInput.Text = value;
        }
    }
}
