/*
 * Mutable record tying a window and its handle to its rule and topmost flag.
 */
using Vanara.PInvoke;

namespace GarmeVan.Windows.ZOrder
{
    public class ZOrderInfo
    {
        public Window Window;
        public HWND Hwnd;
        public ZOrderRule Rule;
        public bool TopMost;
    }
}
