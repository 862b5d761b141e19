using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GarmeVan.Windows;

namespace WindowSpy
{
    using Windows = GarmeVan.Windows.Windows;

    /// <summary>Finds a window by handle (hex or decimal), title or class; OK gives <see cref="WindowHandle"/>.</summary>
    public class FindWindow : Form
    {
        private readonly Windows windows;
        private readonly TextBox searchBox = new TextBox { Dock = DockStyle.Top };
        private readonly ListBox resultList = new ListBox { Dock = DockStyle.Fill };

        public FindWindow(Windows windows)
        {
            this.windows = windows;
            Text = "Find window";
            Width = 600;
            Height = 400;
            searchBox.TextChanged += (sender, e) => Search();
            resultList.DoubleClick += (sender, e) => Choose();
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            ok.Click += (sender, e) => Choose();
            Controls.Add(resultList);
            Controls.Add(searchBox);
            Controls.Add(ok);
            Search();
        }

        public int WindowHandle { get; private set; }

        private void Search()
        {
            var text = searchBox.Text.Trim();
            resultList.Items.Clear();
            foreach (var window in windows.All.Where(w => Matches(w, text)))
                resultList.Items.Add(window);
        }

        internal static bool Matches(Window window, string text)
        {
            if (text.Length == 0)
                return true;
            if ((text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && long.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var handle))
                || long.TryParse(text, out handle))
                return window.Handle == handle;
            return (window.Title ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (window.Class ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void Choose()
        {
            if (!(resultList.SelectedItem is Window window))
                return;
            WindowHandle = (int)window.Handle;
            DialogResult = DialogResult.OK;
        }
    }
}
