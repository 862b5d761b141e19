/*
 * Declares a handler receiving a window handle as a long and its WindowType.
 */
namespace GarmeVan.ScreenReader
{
    public delegate void WindowHandleChangedEventHandler( long handle, WindowType windowType );

}
