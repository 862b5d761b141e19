using System;
using System.Windows.Forms;

namespace WindowSpy
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new WindowsOverview());
        }
    }
}
