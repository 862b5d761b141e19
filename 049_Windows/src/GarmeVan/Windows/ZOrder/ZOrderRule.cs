/*
 * Z-order rule: a parent window handle, serialized to JSON through a custom converter, plus an
 * integer priority.
 */
using Newtonsoft.Json;
using Vanara.PInvoke;

namespace GarmeVan.Windows.ZOrder
{
    public class ZOrderRule
    {
        [JsonConverter(typeof(HWNDConverter))]
        public HWND ParentWindowHwnd;
        public int Priority;
    }
}
