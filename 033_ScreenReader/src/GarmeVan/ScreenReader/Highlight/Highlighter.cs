/*
 * Shows a borderless, click-through, topmost layered window that draws a fading frame around a
 * rectangle supplied by an IBoundsProvider. SetBoundsProvider swaps the provider or config on the
 * UI thread, resets the boundaries and starts a 10 ms timer. On each tick a single background task
 * may ask the provider to refresh, then on the UI thread updates the boundaries and fade level,
 * and then queues one render task. That task draws into a 32bpp bitmap and pushes it to the window
 * with UpdateLayeredWindow. _propertyLock guards the provider, config and layout state, while
 * _resourceLock guards the bitmap.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.ScreenReader.Utility;
using Vanara.PInvoke;

namespace GarmeVan.ScreenReader.Highlight
{
    public sealed class Highlighter : Form, ILogGenerator
    {
        /// <summary>
        /// Step by which the refresh interval grows after each applied check, in seconds.
        /// </summary>
        private const float ACCELERATOR_TIME_INCREMENT_PER_CHECK = 0.001f;

        /// <summary>
        /// Guards _resourceImageBuffer between the render task and OnClosed.
        /// </summary>
        private readonly object _resourceLock = new object();
        /// <summary>
        /// Guards provider, config, boundaries and visibility changes; Monitor is reentrant, so
        /// nested getters that lock again are allowed.
        /// </summary>
        private readonly object _propertyLock = new object();

        private IBoundsProvider _boundsProvider;
        /// <summary>
        /// Time of the previous elapsed measurement, used to turn timer ticks into fade and
        /// throttle steps.
        /// </summary>
        private DateTime _lastUpdate = DateTime.UtcNow;
        /// <summary>
        /// Target rectangle already inflated by the margin, before the border offset is added.
        /// </summary>
        private Rectangle _boundaries;
        private Bitmap _resourceImageBuffer;
        /// <summary>
        /// Fade level from 0 (invisible) to 1 (full colour alpha); it scales the alpha of every
        /// drawn colour.
        /// </summary>
        private double _fadeValue;
        private bool _isOffscreen;
        private readonly float ACCELERATOR_TIME_DEFAULT = 0.2f;
        /// <summary>
        /// Current minimum seconds between provider refreshes; set to 0 when the target moves, then
        /// grown back toward ACCELERATOR_TIME_DEFAULT.
        /// </summary>
        private float _acceleratorDuration = 0.2f;
        /// <summary>
        /// Seconds gathered since the last refresh was applied.
        /// </summary>
        private float _acceleratorTime;
        private HighlighterConfig _config = new HighlighterConfig();
        private SingleTaskContainer _singleTaskMoveResize = new SingleTaskContainer();
        private SingleTaskContainer _singleTaskUpdateVisibility = new SingleTaskContainer();
        private readonly string _name;
        /// <summary>
        /// Cached window handle so the render task can pass it to UpdateLayeredWindow without
        /// reading Handle off the UI thread.
        /// </summary>
        private IntPtr _hHighlighterWindow;

        private IContainer components;
        private System.Windows.Forms.Timer _fadeTimer;


        public Highlighter( HighlighterConfig config, string name )
        {
            InitializeComponent();
            _name = name;
            MinimumSize = Size.Empty;
            _config = config;
        }

        protected override void OnHandleCreated( EventArgs e )
        {
            _hHighlighterWindow = Handle;
            base.OnHandleCreated( e );
        }

        protected override void SetVisibleCore( bool value )
        {
            // Runs Show/Hide under the same lock as provider and config changes, so visibility
            // never changes while they are half applied.
            lock ( _propertyLock )
            {
                base.SetVisibleCore( value );
            }
        }

        private bool EnsureVisibility()
        {
            // True only if a provider is set, the config is enabled and at least one part would
            // draw with non-zero alpha; for example, an opaque BorderColor with BorderSize 0 and
            // transparent other colours gives false.
            lock ( _propertyLock )
            {
                // ReSharper disable once ConvertIfStatementToSwitchStatement
                if ( _boundsProvider == null ) return false;

                if ( !_config.Enabled ) return false;

                var anyColorVisible = _config.BackgroundColor.A != 0;

                var borderVisible = _config.BorderColor.A != 0
                                    && _config.BorderSize > 0;

                var innerRectVisible = _config.Color.A != 0
                                       && _config.InnerSize > 0;

                return anyColorVisible || borderVisible || innerRectVisible;
            }
        }

        public event LogGeneratedEventHandler LogGenerated;


        /// <param name="newConfig">
        /// Highlighter visibility depends on whether the provided config is identical to the one set in the constructor (or a previous call to this method).
        /// If no config is provided (null, the default value), <see cref="Config" /> is used unchanged.
        /// </param>
        public void SetBoundsProvider( IBoundsProvider newBoundsProvider, HighlighterConfig newConfig )
        {
            // Both flags are computed under the lock at call time and captured by Change, so a
            // posted Change applies the decision made here.
            bool boundsProviderChange,
                 configChange;
            lock ( _propertyLock )
            {
                boundsProviderChange = !Equals( newBoundsProvider, _boundsProvider );
                // A null newConfig never counts as a change, so the current config is kept.
                configChange = newConfig != null
                               && _config != newConfig;


                if ( !boundsProviderChange
                     && !configChange ) return;

                // Off the UI thread the change is posted with BeginInvoke and this call returns at
                // once; on the UI thread it is applied right away.
                if ( InvokeRequired )
                {
                    BeginInvoke( new Action( Change ) );
                }
                else
                {
                    Change();
                    return;
                }
            }


            void Change()
            {
                lock ( _propertyLock )
                {
                    if ( configChange ) _config = newConfig;


                    if ( boundsProviderChange )
                    {
                        _boundsProvider = newBoundsProvider;
                        // A new provider restarts the fade from zero at its current rectangle.
                        ResetBoundaries();
                    }


                    // Show or hide according to the new state; both go through SetVisibleCore and
                    // its lock.
                    if ( EnsureVisibility() )
                        Show();
                    else
                        Hide();
                }
            }
        }


        public HighlighterConfig Config
        {
            get
            {
                lock ( _propertyLock ) return _config;
            }
        }

        public IBoundsProvider BoundsProvider
        {
            get
            {
                lock ( _propertyLock ) return _boundsProvider;
            }
        }

        protected override void OnClosed( EventArgs e )
        {
            lock ( _propertyLock )
            {
                // Nulling the task containers makes UpdateVisibility and BeginUpdateVisibility
                // return without scheduling more work.
                _singleTaskMoveResize?.Dispose();
                _singleTaskMoveResize = null;
                _singleTaskUpdateVisibility?.Dispose();
                _singleTaskUpdateVisibility = null;
            }

            lock ( _resourceLock )
            {
                _resourceImageBuffer?.Dispose();
                _resourceImageBuffer = null;
            }

            base.OnClosed( e );
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var createParams = base.CreateParams;

                // Layered allows per-pixel alpha through UpdateLayeredWindow; no-activate keeps
                // focus where it is; transparent lets mouse input fall through; topmost keeps it
                // above other windows; tool window keeps it off the taskbar.
                createParams.ExStyle |= 0x080000//WS_EX_LAYERED
                                        | 0x08000000//WS_EX_NOACTIVATE
                                        | 0x0000020//WS_EX_TRANSPARENT
                                        | 0x0000008//WS_EX_TOPMOST
                                        | 0x0000080;//WS_EX_TOOLWINDOW

                return createParams;
            }
        }

        // ReSharper disable once RedundantNameQualifier
        protected override bool ShowWithoutActivation => true;


        protected override void WndProc( ref Message m )
        {
            // Answering HTTRANSPARENT (-1) to every hit test sends mouse input to the windows
            // underneath.
            if ( m.Msg == 0x0084 )//WM_NCHITTEST
            {
                m.Result = (IntPtr) (-1);
                return;
            }

            base.WndProc( ref m );
        }


        private void OnVisibilityTimerTick( object sender, EventArgs e )
        {
            // Timer ticks do nothing while the highlighter has nothing to draw.
            if ( EnsureVisibility() ) UpdateVisibility();
        }


        private void UpdateVisibility()
        {
            // Works through the move/resize container; with ReturnRunningTaskIfNotFree, a tick
            // that comes while a pass is still running reuses that pass instead of starting
            // another.
            var singleTask = _singleTaskMoveResize;
            if ( singleTask == null ) return;

            singleTask.Run( RunWaitUntilFadedInAndAccelerated,
                            new SingleTaskContainerRunOptions {ReturnRunningTaskIfNotFree = true} );
        }

        private Task RunWaitUntilFadedInAndAccelerated( CancellationToken ct )
        {
            return Task.Run( () => WaitUntilFadedInAndAccelerated( ct ), ct );
        }

        /// <summary>
        /// One pass: measures time since the last pass, refreshes the provider if the throttle
        /// allows, then on the UI thread applies the new rectangle and fade and queues a render.
        /// </summary>
        private async Task WaitUntilFadedInAndAccelerated( CancellationToken ct )
        {
            var elapsed = TimeSpan.Zero;
            IBoundsProvider boundsProvider = null;


            // The provider is captured once so the result can be checked against the provider
            // current when the pass completes.
            lock ( _propertyLock ) boundsProvider = BoundsProvider;


            elapsed = GetElapsedAndResetStopwatch();

            // Most ticks skip the provider refresh; ShouldApplyBoundaries decides from the
            // accumulated time.
            if ( boundsProvider != null && ShouldApplyBoundaries( elapsed ) )
                await boundsProvider.UpdatePropertiesAsync( ct );


            // ReSharper disable once PossiblyMistakenUseOfCancellationToken
            if ( Created ) Invoke( (Action) OnMoveResizeComplete );

            void OnMoveResizeComplete()
            {
                // Checked before and after taking the lock, so a pass cancelled while waiting for
                // the lock makes no change.
                if ( ct.IsCancellationRequested ) return;


                lock ( _propertyLock )
                {
                    if ( ct.IsCancellationRequested ) return;

                    // Drops results that belong to a provider replaced while the refresh was
                    // awaited.
                    if ( boundsProvider != null && !ReferenceEquals( boundsProvider, BoundsProvider ) ) return;


                    // an element can have a *locatable* location (and size) while its size is empty!
                    // also, non-empty elements can have empty location (if at least one dimension if empty)
                    if ( boundsProvider != null ) UpdateBoundaries( boundsProvider.BoundingRectangle, boundsProvider.IsOffscreen );
                    UpdateAlpha( elapsed );
                }


                // Runs after the lock is released, so a render is queued even when no provider was
                // captured, which lets a fade-out still be drawn.
                BeginUpdateVisibility();
            }
        }


        /// <summary>
        /// Returns time since the previous call and restarts the clock; with 10 ms ticks this is
        /// usually about 0.01 s.
        /// </summary>
        private TimeSpan GetElapsedAndResetStopwatch()
        {
            lock ( _propertyLock )
            {
                var now = DateTime.UtcNow;
                var elapsed = now - _lastUpdate;
                _lastUpdate = now;

                return elapsed;
            }
        }

        private void ResetBoundaries()
        {
            // With no provider or rectangle, fade is reset and one pass runs without cancellation
            // so the window content is redrawn.
            var rect = _boundsProvider?.BoundingRectangle;
            if ( !rect.HasValue )
            {
                _fadeValue = 0d;
                _ = WaitUntilFadedInAndAccelerated( CancellationToken.None );
                return;
            }

            _boundaries = rect.Value;
            _boundaries.Inflate( _config.Margin, _config.Margin );
            Bounds = GetBounds();
            _fadeValue = 0d;

            if ( _fadeValue == 0d )
            {
                // Restarting the clock keeps the first tick from seeing a large elapsed time and
                // jumping the fade.
                _lastUpdate = DateTime.UtcNow;
                _fadeTimer.Start();
            }
        }

        private int CalculateBoundsOffset()
        {
            // Total frame thickness per side; BorderSize 2 and InnerSize 3 give 2*2+3 = 7 pixels.
            return _config.BorderSize * 2 + _config.InnerSize;
        }

        private Rectangle GetVirtualScreenBounds()
        {
            // Union of all monitor bounds, so the window can span several screens but is clipped
            // to the desktop.
            return Screen.AllScreens.Select( screen => screen.Bounds ).Aggregate( Rectangle.Union );
        }

        private Rectangle GetBounds()
        {
            var screenBounds = GetVirtualScreenBounds();
            var rect = _boundaries;
            // Grows the target by the frame thickness on every side, so the frame sits outside the
            // margin-inflated target.
            rect.Inflate( CalculateBoundsOffset(), CalculateBoundsOffset() );

            return Rectangle.Intersect( screenBounds, Rectangle.Ceiling( rect ) );
        }

        private void UpdateAlpha( TimeSpan elapsed )
        {
            // Fades in while the target is visible; with FadeDurationInSeconds 0.5 and 0.01 s
            // ticks, each tick adds 0.02, so full alpha takes about 50 ticks. A duration of 0 or
            // less jumps straight to 1 or 0.
            if ( _boundsProvider != null && !_isOffscreen )
                _fadeValue = _config.FadeDurationInSeconds <= 0f ? 1d : Math.Min( 1d, _fadeValue + elapsed.TotalSeconds / _config.FadeDurationInSeconds );
            else if ( _fadeValue != 0d )
            {
                _fadeValue = _config.FadeDurationInSeconds <= 0f ? 0d : Math.Max( 0d, _fadeValue - elapsed.TotalSeconds / _config.FadeDurationInSeconds );

                // While offscreen the timer keeps running so a return on screen is seen; it stops
                // only when the fade reaches 0 with no provider set.
                if ( _fadeValue == 0d && !_isOffscreen ) _fadeTimer.Stop();
            }
        }

        private bool ShouldApplyBoundaries( TimeSpan elapsed )
        {
            // Example: right after a move the duration is 0, so the next call returns true and
            // sets the duration to max(0.001, 0.001) = 0.001; each applied check adds 0.001 until
            // the cap of 0.2 s, so refreshes are frequent just after movement and slow down once
            // the target settles.
            _acceleratorTime += (float) elapsed.TotalSeconds;
            if ( _acceleratorTime < _acceleratorDuration ) return false;

            if ( _acceleratorDuration < ACCELERATOR_TIME_DEFAULT )
                _acceleratorDuration = Math.Min( ACCELERATOR_TIME_DEFAULT, Math.Max( _acceleratorDuration + ACCELERATOR_TIME_INCREMENT_PER_CHECK, ACCELERATOR_TIME_INCREMENT_PER_CHECK ) );


            _acceleratorTime = 0f;

            return true;
        }

        private void UpdateBoundaries( Rectangle? newRect, bool? newIsOffscreen )
        {
            if ( BoundsProvider == null ) return;

            if ( !newRect.HasValue ) return;


            var boundaries = newRect.Value;
            // An empty rectangle or an offscreen flag hides the highlight, but the old _boundaries
            // are kept so it fades out where it was.
            var movedOffscreen = newIsOffscreen != null && newIsOffscreen.Value;
            _isOffscreen = boundaries.IsEmpty || movedOffscreen;
            if ( _isOffscreen ) return;

            boundaries.Inflate( _config.Margin, _config.Margin );

            // Comparison includes the margin so an unchanged target causes no window move.
            if ( _boundaries.Equals( boundaries ) ) return;

            _boundaries = boundaries;
            Bounds = GetBounds();
            // Resetting the throttle makes the next pass refresh at once, so a moving target is
            // followed closely.
            _acceleratorDuration = 0;
            _acceleratorTime = _acceleratorDuration;
        }


        private Task BeginUpdateVisibility()
        {
            var singleTask = _singleTaskUpdateVisibility;
            if ( singleTask == null ) return null;

            // Same coalescing as UpdateVisibility, but through its own container, so rendering
            // never blocks position updates.
            return singleTask.Run( RunRenderHighlight, new SingleTaskContainerRunOptions {ReturnRunningTaskIfNotFree = true} );
        }

        private Task RunRenderHighlight( CancellationToken ct )
        {
            return Task.Run( RenderHighlight, ct );
        }


        private void RenderHighlight()
        {
            lock ( _resourceLock )
            {
                // The buffer is reallocated only when the window size changes; its size must match
                // the size given to UpdateLayeredWindow.
                if ( _resourceImageBuffer == null ||
                     _resourceImageBuffer.Size != Bounds.Size )
                {
                    _resourceImageBuffer?.Dispose();

                    _resourceImageBuffer = new Bitmap( Bounds.Width,
                                                       Bounds.Height,
                                                       PixelFormat.Format32bppArgb );
                }


                DrawHighlight();
                UpdateLayeredWindowContent();
            }
        }

        private void DrawHighlight()
        {
            using ( var graphics = Graphics.FromImage( _resourceImageBuffer ) )
            {
                if ( EnsureVisibility() )
                {
                    // Background alpha is scaled by the fade; for example, alpha 128 at fade 0.5
                    // gives 64.
                    graphics.Clear( Color.FromArgb( (int) (_config.BackgroundColor.A * _fadeValue), _config.BackgroundColor ) );

                    var rect = new Rectangle( Point.Empty, _resourceImageBuffer.Size );
                    var originalRect = rect;
                    rect.Inflate( CalculateBoundsOffset() * -1 - 1, CalculateBoundsOffset() * -1 - 1 );

                    using ( var borderPen = new Pen( Color.FromArgb( (int) (_fadeValue * _config.BorderColor.A), _config.BorderColor ), 1f ) )
                    using ( var pen = new Pen( Color.FromArgb( (int) (_fadeValue * _config.Color.A), _config.Color ), 1f ) )
                    {
                        rect = originalRect;
                        // The start rectangle is inset by offset+1, so ring index 1 begins just
                        // outside it and the outermost ring, at index offset, stays inside the
                        // buffer.
                        rect.Inflate( CalculateBoundsOffset() * -1 - 1, CalculateBoundsOffset() * -1 - 1 );

                        // index is shared across the three calls, so rings are laid from the
                        // inside out: border rings, then inner colour rings, then border rings
                        // again.
                        var index = 1;
                        DrawBorderRing( graphics, borderPen, rect, ref index, _config.BorderSize, _config.Style );
                        DrawBorderRing( graphics, pen,       rect, ref index, _config.InnerSize,  _config.Style );
                        DrawBorderRing( graphics, borderPen, rect, ref index, _config.BorderSize, _config.Style );
                    }
                }
                else
                    graphics.Clear( Color.Transparent );
            }
        }

        private void UpdateLayeredWindowContent()
        {
            // Source origin in the memory DC; the whole bitmap is copied from its top-left corner.
            var nulPoint = default( POINT );
            lock ( _resourceLock )
            {
                if ( _resourceImageBuffer == null ) return;


                var hdcScreen = User32.GetDC( HWND.NULL );
                var hdcMem = Gdi32.CreateCompatibleDC( hdcScreen );
                var hBitmap = (HGDIOBJ) IntPtr.Zero;
                var oldBitmap = (HGDIOBJ) IntPtr.Zero;

                try
                {
                    // GetHbitmap keeps per-pixel alpha, which AC_SRC_ALPHA then uses;
                    // SourceConstantAlpha 255 leaves all fading to the pixel alpha values.
                    hBitmap = new HGDIOBJ( _resourceImageBuffer.GetHbitmap( Color.FromArgb( 0 ) ) );
                    oldBitmap = Gdi32.SelectObject( hdcMem, hBitmap );


                    var blendFunction = new Gdi32.BLENDFUNCTION
                                        {
                                            BlendOp = 0x0, //AC_SRC_OVER
                                            BlendFlags = 0x0,
                                            SourceConstantAlpha = 255,
                                            AlphaFormat = 0x1, //AC_SRC_ALPHA
                                        };
                    var hwnd = new HWND( _hHighlighterWindow );
                    User32.UpdateLayeredWindow( hwnd,
                                                hdcScreen,
                                                (POINT) Location,
                                                (SIZE) Size,
                                                hdcMem,
                                                nulPoint,
                                                default,
                                                blendFunction,
                                                User32.UpdateLayeredWindowFlags.ULW_ALPHA );
                }
                finally
                {
                    if ( hBitmap != IntPtr.Zero )
                    {
                        // The previous bitmap is selected back before the new one is deleted,
                        // because GDI will not delete an object still selected into a DC.
                        Gdi32.SelectObject( hdcMem, oldBitmap );
                        Gdi32.DeleteObject( hBitmap );
                        Gdi32.DeleteDC( hdcMem );
                    }
                }
            }
        }


        // https://docs.microsoft.com/en-us/dotnet/api/system.componentmodel.component.dispose#notes-to-inheritors
        protected override void Dispose( bool value )
        {
            if ( value )
                components?.Dispose();

            base.Dispose( value );
        }


        /// <summary>
        /// The 10 ms timer drives fade and tracking; Enabled false keeps the form from taking
        /// input.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            _fadeTimer = new System.Windows.Forms.Timer( components );
            SuspendLayout();
            _fadeTimer.Interval = 10;
            _fadeTimer.Tick += OnVisibilityTimerTick;
            AutoScaleDimensions = new SizeF( 6F, 13F );
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size( 284, 261 );
            ControlBox = false;
            DoubleBuffered = true;
            Enabled = false;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = SpeechStringTable.GetString( 1245143301 );
            Padding = new Padding( 2 );
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = SpeechStringTable.GetString( 1245143415 );
            ResumeLayout( false );
        }


        /// <summary>
        /// Draws size one-pixel frames, each one pixel further out than the last, and advances the
        /// caller's index; size 0 draws nothing and leaves index unchanged.
        /// </summary>
        internal static void DrawBorderRing( Graphics graphics, Pen pen, Rectangle rect, ref int index, int size, HighlighterStyle style )
        {
            for ( var i = 0; i < size; i++ )
            {
                DrawRectangleFrame( graphics,
                                    pen,
                                    rect.X - index,
                                    rect.Y - index,
                                    rect.Width + index * 2,
                                    rect.Height + index * 2,
                                    style );
                ++index;
            }
        }


        internal static void DrawStyledLine( Graphics graphics, Pen pen, int startX, int startY, int endX, int endY, HighlighterStyle style )
        {
            switch ( style )
            {
                case HighlighterStyle.Normal:
                    graphics.DrawLine( pen, startX, startY, endX, endY );
                    break;
                default:
                    // Non-Normal styles split the line into equal parts and draw every other one;
                    // a 100-pixel line gives 20 parts of 5 px, and a 10-pixel line gives the
                    // minimum 5 parts, drawing parts 0, 2 and 4.
                    var delta = (int) Math.Sqrt( Math.Pow( endX - startX, 2 ) + Math.Pow( endY - startY, 2 ) );
                    var parts = Math.Max( 5, delta / 5 );
                    for ( var i = 0; i < parts; i++ )
                        if ( i % 2 == 0 )
                        {
                            var x1 = startX + (endX - startX) * i / parts;
                            var y1 = startY + (endY - startY) * i / parts;
                            var x2 = startX + (endX - startX) * (i + 1) / parts;
                            var y2 = startY + (endY - startY) * (i + 1) / parts;
                            graphics.DrawLine( pen, x1, y1, x2, y2 );
                        }


                    break;
            }
        }


        internal static void DrawRectangleFrame( Graphics graphics, Pen pen, int x, int y, int width, int height, HighlighterStyle style )
        {
            // Each side starts at its own corner and stops one pixel before the next one, going
            // clockwise, so each corner pixel is drawn once and each dash pattern starts at a
            // corner.
            DrawStyledLine( graphics, pen, x, y, x + (width - 1), y, style );
            DrawStyledLine( graphics, pen, x + width, y, x + width, y + height - 1, style );
            DrawStyledLine( graphics, pen, x + width, y + height, x + 1, y + height, style );
            DrawStyledLine( graphics, pen, x, y + height, x, y + 1, style );
        }
    }
}
