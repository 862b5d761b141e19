/*
 * Shows a modal message box owned by a tiny invisible form placed off-screen, which is made
 * topmost and hidden once shown, then closed after the box is dismissed.
 */
using System.Drawing;
using System.Windows.Forms;

internal static class MessageBoxPresenter
{
    public static void Show(string text, string caption, MessageBoxIcon icon, IWin32Window parent = null)
    {
        // A 1x1 form at -10000,-10000 stays out of sight and off the taskbar while still serving
        // as the message box owner.
        var form = new Form
        {
            ShowInTaskbar = false, Size = new Size(1, 1), StartPosition = FormStartPosition.Manual,
            Location = new Point(-10000, -10000)
        };

        form.Shown += (sender, e) => 
        {
            form.TopMost = true;
            form.Visible = false;
        };

        if (parent != null)
            form.ShowDialog(parent);
        else
            form.Show();
        
        MessageBox.Show(form, text, caption, MessageBoxButtons.OK, icon);

        form.Close();
    }
}
