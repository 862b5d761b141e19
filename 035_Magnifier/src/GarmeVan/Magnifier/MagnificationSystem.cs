/*
 * Controls Windows magnification through the Magnification API in one of two modes: a separate
 * magnifier window that follows the mouse, or a full-screen zoom centered on the cursor. Each
 * property setter takes the shared lock, stores the new value, applies it to whichever mode is
 * active, and then raises its changed event after leaving the lock. Enabling calls MagInitialize
 * and starts the chosen mode. Toggling ShowWindow while enabled tears down one mode and starts the
 * other. Dispose turns magnification off and then releases the dispatcher whose context is exposed
 * for RPC calls.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using GarmeVan.Common.Module.Dispatchers;
using Vanara.PInvoke;

using static Vanara.PInvoke.Magnification;
using static Vanara.PInvoke.User32;

namespace GarmeVan.Magnifier
{
    public sealed class MagnificationSystem
      : IMagnification, System.IDisposable, JsonRPC.IRPCMethodCallSynchronizationContextProvider
    {
        /// <summary>
        /// Every getter, every setter and FireMousePositionChanged take this lock; because C# locks
        /// are reentrant, setters can read Enabled and ShowWindow while already holding it.
        /// </summary>
        private readonly object _syncRoot = new object();
        private float _factor = 2.0f;
        private bool _enabled;
        /// <summary>
        /// Makes repeated Initialize or Uninitialize calls return early, so MagInitialize and
        /// MagUninitialize are not called twice in a row.
        /// </summary>
        private bool _magInitialized;
        private bool _showWindow = true;
        private int _windowSize = 500;
        /// <summary>
        /// Set only by InitializeNotFullscreen and nulled by UnInitializeNotFullscreen, so it holds
        /// a window only while enabled in window mode.
        /// </summary>
        private MagnifierWindow _magWindow;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage( "Style", "IDE0069:Disposable fields should be disposed", Justification = "Disposed" )]
        private SharedWindowDispatcher _dispatcher = SharedDispatchers.GetSharedWindowDispatcher( "GarmeVan.Magnifier.MagnificationSystem", "_mag_dispatcher_" );

        public MagnificationSystem()
        {
        }

        public event MagnificationValueChangedEventHandler<long> WindowHandleChanged;

        public event MagnificationValueChangedEventHandler<bool> EnabledChanged;

        public event MagnificationValueChangedEventHandler<float> FactorChanged;

        public event MagnificationValueChangedEventHandler<bool> ShowWindowChanged;

        public event MagnificationValueChangedEventHandler<int> WindowSizeChanged;

        public bool Enabled
        {
            get { lock ( _syncRoot ) return _enabled; }
            set
            {
                lock ( _syncRoot )
                {
                    // Returning here also skips the event, so EnabledChanged fires only when the
                    // value really changes.
                    if ( _enabled == value )
                        return;
                    _enabled = value;
                    if ( _enabled )
                        Initialize();
                    else
                        Uninitialize();
                }
                // The handler runs outside the lock, so subscribers never execute while _syncRoot
                // is held.
                var handler = EnabledChanged;
                handler?.Invoke( _enabled );
            }
        }

        public bool ShowWindow
        {
            get { lock ( _syncRoot ) return _showWindow; }
            set
            {
                lock ( _syncRoot )
                {
                    if ( _showWindow == value )
                        return;
                    _showWindow = value;
                    // While disabled, only the flag changes and Initialize picks the mode later.
                    // Switching to window mode resets the full-screen zoom first. Switching away
                    // disposes the window and immediately zooms around the cursor.
                    if ( Enabled )
                    if ( _showWindow )
                        InitializeNotFullscreen();
                    else
                    {
                        UnInitializeNotFullscreen();
                        FullscreenTransform();
                    }
                }
                var handler = ShowWindowChanged;
                handler?.Invoke( _showWindow );
            }
        }

        public int WindowSize
        {
            get { lock ( _syncRoot ) return _windowSize; }
            set
            {
                lock ( _syncRoot )
                {
                    if ( _windowSize == value )
                        return;
                    // Values below 1 are stored as 1, so -20 becomes 1. The window is resized only
                    // when it exists.
                    _windowSize = Math.Max( 1, value );
                    if ( Enabled && ShowWindow )
                        _magWindow.WindowSize = _windowSize;
                }
                var handler = WindowSizeChanged;
                handler?.Invoke( _windowSize );
            }
        }

        public float Factor
        {
            get { lock ( _syncRoot ) return _factor; }
            set
            {
                lock ( _syncRoot )
                {
                    if ( _factor == value )
                        return;
                    // Stored as at least 0.1. In window mode the window receives the new factor;
                    // otherwise the full-screen zoom is recomputed around the current cursor.
                    _factor = Math.Max( 0.1f, value );
                    if ( Enabled )
                    if ( ShowWindow )
                        _magWindow.Factor = _factor;
                    else
                        FullscreenTransform();
                }
                var handler = FactorChanged;
                handler?.Invoke( _factor );
            }
        }

        private void Uninitialize()
        {
            if ( !_magInitialized )
                return;
            // The flag is cleared before teardown, matching Initialize, which sets it before
            // MagInitialize.
            _magInitialized = false;
            if ( ShowWindow )
                UnInitializeNotFullscreen();
            MagUninitialize();
        }

        private void Initialize()
        {
            if ( _magInitialized )
                return;
            _magInitialized = true;
            // MagInitialize must run before the Mag* calls made by either mode's setup.
            MagInitialize();
            if ( ShowWindow )
                InitializeNotFullscreen();
            else
                FullscreenTransform();
        }

        private void InitializeNotFullscreen()
        {
            // Reset the fullscreen magnification
            MagSetFullscreenTransform( magLevel: 1.0f, xOffset: 0, yOffset: 0 );
            // Turns off input remapping so clicks land on real screen coordinates while the window
            // mode shows the zoom.
            MagSetInputTransform( false, new RECT(), new RECT() );

            // Display the magnifier window used to show the magnifier
            _magWindow = new MagnifierWindow();
            // Re-raises the window's handle changes through this class's own WindowHandleChanged
            // event.
            _magWindow.WindowHandleChanged += handle => WindowHandleChanged?.Invoke( handle );
            _magWindow.WindowSize = _windowSize;
            _magWindow.Factor = _factor;
            _magWindow.Show();

            // Hide the mouse cursor, since the magnifier window will show it instead
            MagShowSystemCursor( false );
        }

        private void UnInitializeNotFullscreen()
        {
            // Reset the mouse cursor to show the default
            MagShowSystemCursor( true );

            // Destroy the magnifier window
            _magWindow.Dispose();
            _magWindow = null;
        }

        /// <summary>
        /// Returns the union of all monitor bounds. For example, monitors at (0,0,1920,1080) and
        /// (1920,0,1280,1024) yield (0,0,3200,1080).
        /// </summary>
        private Rectangle GetTotalBounds()
        {
            int left = int.MaxValue;
            int right = int.MinValue;
            int top = int.MaxValue;
            int bottom = int.MinValue;
            foreach ( var screen in Screen.AllScreens )
            {
                var r = screen.Bounds;
                left = Math.Min( left, r.Left );
                right = Math.Max( right, r.Right );
                top = Math.Min( top, r.Top );
                bottom = Math.Max( bottom, r.Bottom );
            }
            return new Rectangle( left, top, right - left, bottom - top );
        }

        private void FullscreenTransform( int? x = null, int? y = null )
        {
            // The cursor position replaces both coordinates when either one is missing.
            if ( !x.HasValue || !y.HasValue )
            {
                var current = Cursor.Position;
                x = current.X;
                y = current.Y;
            }
            var bounds = Screen.PrimaryScreen.Bounds;

            // https://stackoverflow.com/questions/46463530/understanding-magsetfullscreentransform-usage

            // https://stackoverflow.com/questions/24844877/c-vb-net-wpf-how-to-encapsulate-windows-magnifier-function-into-application-sen

            var interceptToScreenRatio = ( 1.0 - ( 1.0 / _factor ) ) * 0.5;

            // The offset is the point minus the share of the screen hidden on each side. With
            // factor 2 on a 1920x1080 primary screen, the ratio is (1 - 1/2) * 0.5 = 0.25. A
            // cursor at (960,540) then gives an offset of (480,270), so the visible region
            // 480..1440 by 270..810 stays centered on the cursor.
            var newZoomLeft = x.Value - ( bounds.Width * interceptToScreenRatio );
            var newZoomTop = y.Value - ( bounds.Height * interceptToScreenRatio );

            // Offsets are truncated to int before being applied.
            MagSetFullscreenTransform( _factor, (int)newZoomLeft, (int)newZoomTop );

            // Keeps mouse input mapped onto the magnified content that is now displayed.
            FullscreenTransformToInputTransform();
        }

        /// <summary>
        /// Reads back the transform that was actually applied and maps the magnified source area
        /// onto the desktop. With total bounds of 1920x1080, magnification 2 and offset (480,270),
        /// the source is (480,270)-(1440,810) and the destination is (0,0)-(1920,1080). Returns
        /// false if either the read or the set fails.
        /// </summary>
        private bool FullscreenTransformToInputTransform()
        {
            var current = MagGetFullscreenTransform( out var currentMag, out var currentOffsetX, out var currentOffsetY );
            if ( current )
            {
                var r = GetTotalBounds();
                RECT source = new RECT();
                RECT dest = new RECT();
                dest.left = 0;
                dest.top = 0;
                dest.right = r.Right;
                dest.bottom = r.Bottom;
                source.left = currentOffsetX;
                source.top = currentOffsetY;
                source.right = source.left + (int)( dest.right / currentMag );
                source.bottom = source.top + (int)( dest.bottom / currentMag );
                current = MagSetInputTransform( true, source, dest );
            }
            return current;
        }

        /// <summary>
        /// Ignored while disabled. In full-screen mode, a null coordinate falls back to the cursor
        /// position; in window mode, the nulls pass to the window unchanged.
        /// </summary>
        public void FireMousePositionChanged( System.Nullable<int> x, System.Nullable<int> y )
        {
            lock ( _syncRoot )
            {
                if ( !_enabled )
                    return;
                if ( _showWindow )
                    _magWindow.FireMousePositionChanged( x, y );
                else
                    FullscreenTransform( x, y );
            }
        }

        public void Dispose()
        {
            // Uninitializes through the setter, raising EnabledChanged if magnification was on,
            // before the dispatcher is released.
            Enabled = false;
            _dispatcher.Dispose();
        }

        /// <summary>
        /// Supplies the shared dispatcher's context to the RPC layer through the implemented
        /// provider interface.
        /// </summary>
        public SynchronizationContext SynchronizationContext => _dispatcher.SynchronizationContext;
    }
}
