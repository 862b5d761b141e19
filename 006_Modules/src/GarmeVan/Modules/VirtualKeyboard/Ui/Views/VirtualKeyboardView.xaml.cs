using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Audio;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Input;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Modules.Contracts.SpeechRecognizer;
using GarmeVan.Modules.Contracts.VirtualKeyboard;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.VirtualKeyboard.Ui.ViewModels;
using GarmeVan.WPF.Controls;

#pragma warning disable IDE0270 // Use coalesce expression

namespace GarmeVan.Modules.VirtualKeyboard.Ui.Views
{
	/// <summary>
	/// Interaction logic for VirtualKeyboardView.xaml
	/// </summary>
	public partial class VirtualKeyboardView : GarmeVanWindow
	{
		private const int WM_WINDOWPOSCHANGING = 0x0046;
		private const int WM_MOUSEACTIVATE = 0x0021;
		private const int MA_NOACTIVATE = 3;

		private readonly IAreas areasModule;
		private readonly GarmeVanConfig config;
		private readonly IEnvironment environment;
		private readonly ISessions sessionsModule;
		private readonly VirtualKeyboardViewModel viewModel;
		private readonly IVirtualKeyboard virtualKeyboardModule;
		private readonly IWindowAreaRestrictor windowAreaRestrictor;
		private readonly IWindows windowsModule;
		private readonly ILogger logger;
		private readonly ILocalization localization;
		private readonly System.Windows.Threading.DispatcherTimer ledStatusTimer;

		private IArea area;
		private WindowAreaRestrictionRule restrictionRule;
		private bool firstTimeShow;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of <see cref="Modules.VirtualKeyboard.Ui.Views.VirtualKeyboardView" />.
		/// </summary>
		/// <param name="windows">An instance of <see cref="Modules.Contracts.Windows.IWindows" />.</param>
		/// <param name="logger">An instance of <see cref="Modules.Contracts.Logger.ILogger" />.</param>
		/// <param name="sessions">An instance of <see cref="Modules.Contracts.Sessions.ISessions" />.</param>
		/// <param name="virtualKeyboard">An instance of <see cref="Modules.Contracts.VirtualKeyboard.IVirtualKeyboard" />.</param>
		/// <param name="areas">An instance of <see cref="Modules.Contracts.Areas.IAreas" />.</param>
		/// <param name="environment">An instance of <see cref="Modules.Contracts.Environment.IEnvironment" />.</param>
		/// <param name="windowAreaRestrictor">An instance of <see cref="Modules.Contracts.Windows.IWindowAreaRestrictor" />.</param>
		/// <param name="keyboardLayouts">An instance of <see cref="Modules.Contracts.Input.IKeyboardLayouts" />.</param>
		public VirtualKeyboardView( IWindows windows, ILogger logger, ISessions sessions, IVirtualKeyboard virtualKeyboard, IAreas areas, IEnvironment environment, IWindowAreaRestrictor windowAreaRestrictor, IKeyboardLayouts keyboardLayouts, GarmeVanConfig config, ISpeechRecognizer speechRecognizer, Modules.Contracts.Localization.ILocalization localization, Modules.Contracts.Audio.IAudio audio )
		{
			this.sessionsModule		= sessions;
			this.windowAreaRestrictor	= windowAreaRestrictor;
			this.environment			= environment;
			this.virtualKeyboardModule	= virtualKeyboard;
			this.areasModule			= areas;
			this.config					= config;
			this.windowsModule			= windows;
			this.logger				= logger;
			this.localization			= localization;

			base.DataContext = viewModel = new VirtualKeyboardViewModel( virtualKeyboard, ( (GarmeVan.VirtualKeyboard.VirtualKeyboardBase) virtualKeyboard ).KeySynthesizer, ( (Modules.Input.KeyboardLayouts) keyboardLayouts ).internalLayouts, speechRecognizer, localization, environment, audio );

			this.InitializeComponent();

			// Workaround for bug: https://developercommunity.visualstudio.com/t/WPF--GESTURE-Needed-to-display-fingerpr/10540463
			DisableTouchDefaultToStylusCoreGesture();

			this.SetupArea();
			virtualKeyboard.Layout = virtualKeyboard.LoadConfiguredVirtualKeyboardLayout();

			this.Closed += this.OnClosed;
			this.SizeChanged += this.OnSizeChanged;
			this.LocationChanged += this.OnPositionChanged;

			KeysControl.SizeChanged += this.OnItemsControlSizeChanged;

			virtualKeyboard.IsScrollLock	= false;
			virtualKeyboard.IsNumLock		= true;
			virtualKeyboard.IsCapsLock		= false;
			virtualKeyboard.EnabledChanged	+= this.OnEnabledChanged;
			virtualKeyboard.Collapsed		+= this.OnExpandModeChanged;
			virtualKeyboard.Expanded		+= this.OnExpandModeChanged;
			virtualKeyboard.Docked			+= this.OnDockModeChanged;
			virtualKeyboard.Undocked		+= this.OnDockModeChanged;

			this.UpdateDocking();
			this.UpdateVisibilityBoundsAndDocking();

			var presentationSource			= (DependencyProperty) typeof(PresentationSource).GetField( "IsSourceCheckEnabledProperty", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic ).GetValue( null );
			presentationSource.OverrideMetadata(
				typeof( DependencyObject ),
				new FrameworkPropertyMetadata(
					presentationSource.DefaultMetadata.DefaultValue,
					OnIsSourceCheckEnabled
				)
			);
			sessions.Default.SessionEnding += this.OnSessionEnding;

			ledStatusTimer = new( System.Windows.Threading.DispatcherPriority.Background )
			{
				Interval = TimeSpan.FromMilliseconds( 100 ),
			};
			ledStatusTimer.Tick += this.LedStatusTimer_Tick;
			ledStatusTimer.Start();
		}

		private void LedStatusTimer_Tick( object sender, EventArgs e )
		{
			viewModel.TriggerLedStatusCheck();
		}

		private void OnSessionEnding()
		{
			firstTimeShow = true;
			viewModel.ResetModifiers();
		}

		private void OnIsSourceCheckEnabled( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
			if ( sender.GetType().Name.Contains( "Popup" ) )
			{
				var parentPopup = LogicalTreeHelper.GetParent( sender ) as Popup;
				if ( parentPopup == null)
					return;

				if ( Window.GetWindow( parentPopup ) != this )
					return;

				var popupHwnd = GetPopupAbsoluteHwndSource( parentPopup );
				if (popupHwnd == null)
					return;

				var popupWindow = this.windowsModule.FindByHandle( popupHwnd.Handle.ToInt64() );
				if (popupWindow == null)
					return;

				try
				{
					var interop = new WindowInteropHelper( this );
					popupWindow.SetZOrderRule( new GarmeVan.Windows.ZOrder.ZOrderRule { ParentWindowHwnd = interop.Handle } );
				} catch { }
			}
		}

		private static HwndSource GetPopupAbsoluteHwndSource( Popup popup )
		{
			return PresentationSource.CurrentSources.OfType<HwndSource>().FirstOrDefault( x => x.RootVisual is FrameworkElement fe && fe.Parent == popup );
		}

		private void OnLoaded( object sender, RoutedEventArgs e )
		{
			var interop  = new WindowInteropHelper( this );
			var vkWindow = this.windowsModule.FindByHandle( interop.Handle.ToInt64() );
			vkWindow.IsTaskbarWindow = false;
			vkWindow.SetZOrderPreference( Contracts.Windows.ZOrderPreference.Zero, int.MaxValue - 8 );
		}

		private void OnItemsControlSizeChanged( object sender, SizeChangedEventArgs e )
		{
			this.UpdateBounds();
		}

		/// <summary>
		/// Determines if we need to show the virtual keyboard.
		/// </summary>
		/// <returns><see langword="true" /> if we need to show the virtual keyboard, <see langword="false" /> if not.</returns>
		private bool ShouldShowVirtualKeyboard()
		{
			var isVisible = this.virtualKeyboardModule.Enabled;

			if ( this.config.Ui.VirtualKeyboard.HideWhenCollapsed )
				if ( !this.virtualKeyboardModule.IsExpanded )
					isVisible = false;

			if ( this.config.Ui.VirtualKeyboard.HideWhenUserIsIdle )
				if ( this.sessionsModule.UserIdle.IsActive )
					isVisible = false;

			return isVisible;
		}

		private bool IsDocked()
		{
			return this.virtualKeyboardModule.IsDocked;
		}

		private void OnClosed( object sender, EventArgs e )
		{
			this.virtualKeyboardModule.EnabledChanged -= this.OnEnabledChanged;
			this.virtualKeyboardModule.Collapsed -= this.OnExpandModeChanged;
			this.virtualKeyboardModule.Expanded -= this.OnExpandModeChanged;
			this.virtualKeyboardModule.Docked -= this.OnDockModeChanged;
			this.virtualKeyboardModule.Undocked -= this.OnDockModeChanged;
			this.sessionsModule.Default.SessionEnding -= this.OnSessionEnding;
			this.area.AreaChanged -= this.OnAreaChanged;

			viewModel.Dispose();
			ledStatusTimer.Stop();
		}

		/// <summary>
		/// Setup area.
		/// </summary>
		private void SetupArea()
		{
			this.area = this.areasModule.CreateAreaWithConfig( new AreaConfig
			{
				Name = "VirtualKeyboard",
				Size = new Unit1D( 0, UnitMode.Pixel ),
				DockType = AreaDockType.Bottom,
				Priority = -99,
				ParentName = nameof( Contracts.Areas.Data.BuiltInAreas.Desktop )
			} );
			this.area.AreaChanged += this.OnAreaChanged;
		}

		private void OnAreaChanged( IArea _ )
		{
			this.Dispatch( this.UpdatePositionFromArea );
		}

		protected override void OnSourceInitialized( EventArgs e )
		{
			var source = PresentationSource.FromVisual( this ) as HwndSource;

			HwndSourceHook handler = WndProc;
			source.AddHook( handler );

			this.restrictionRule = new WindowAreaRestrictionRule
			{
				Filter = new WindowFilter { Handle = source.Handle.ToInt64() },
				AreaRestrictionConfig = new WindowAreaRestrictionConfig { WindowAreaRestrictMode = WindowAreaRestrictMode.Inside },
				Priority = int.MaxValue,
			};

			if ( this.virtualKeyboardModule.IsDocked )
				this.windowAreaRestrictor.AddRule( this.restrictionRule );

			// Prevent the window from being activated
			base.OnSourceInitialized( e );
			{
				var exstyle = (Vanara.PInvoke.User32.WindowStylesEx)Vanara.PInvoke.User32.GetWindowLong( source.Handle, Vanara.PInvoke.User32.WindowLongFlags.GWL_EXSTYLE );
				exstyle |= Vanara.PInvoke.User32.WindowStylesEx.WS_EX_NOACTIVATE;

				Vanara.PInvoke.User32.SetWindowLong( source.Handle, Vanara.PInvoke.User32.WindowLongFlags.GWL_EXSTYLE, (int) exstyle );
			}
		}

		private IntPtr WndProc( IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled )
		{
			switch ( msg )
			{
				case WM_WINDOWPOSCHANGING:
				{
					if ( !this.IsDocked() || !ShouldShowVirtualKeyboard() )
						break;

					var pos = (Vanara.PInvoke.User32.WINDOWPOS) Marshal.PtrToStructure( lParam, typeof(Vanara.PInvoke.User32.WINDOWPOS) );
					if (0 != ( pos.flags & Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOMOVE ))
						break;

					var bounds	= this.area.Bounds;
					pos.x		= bounds.Left;
					pos.y		= bounds.Top;

					Marshal.StructureToPtr( pos, lParam, true );

					break;
				}

				case WM_MOUSEACTIVATE:
				{
					handled = true;
					return new IntPtr( MA_NOACTIVATE );
				}
			}

			return IntPtr.Zero;
		}

		protected override void OnActivated( EventArgs e )
		{
		}

		#endregion Constructors

		#region Helper Functions

		/// <summary>
		/// Sets default the virtual keyboard position.
		/// </summary>
		private void SetPosition()
		{
			if ( this.DpiAwareActualWidth == 0 || this.DpiAwareActualHeight == 0 )
			{
				this.SizeChanged += this.SetPositionAfterSizeChanged;
				return;
			}

			HorizontalAlignment horizontal;
			VerticalAlignment vertical;

			switch ( this.config.Ui.VirtualKeyboard.FloatingDefaultPosition )
			{
				case Configuration.VirtualKeyboardFloatingPosition.TopLeft:
					vertical = VerticalAlignment.Top;
					horizontal = HorizontalAlignment.Left;
					break;

				case Configuration.VirtualKeyboardFloatingPosition.TopCenter:
					vertical = VerticalAlignment.Top;
					horizontal = HorizontalAlignment.Center;
					break;

				case Configuration.VirtualKeyboardFloatingPosition.TopRight:
					vertical = VerticalAlignment.Top;
					horizontal = HorizontalAlignment.Right;
					break;

				case Configuration.VirtualKeyboardFloatingPosition.CenterLeft:
					vertical = VerticalAlignment.Center;
					horizontal = HorizontalAlignment.Left;
					break;

				default:
				case Configuration.VirtualKeyboardFloatingPosition.CenterCenter:
					vertical = VerticalAlignment.Center;
					horizontal = HorizontalAlignment.Center;
					break;

				case Configuration.VirtualKeyboardFloatingPosition.CenterRight:
					vertical = VerticalAlignment.Center;
					horizontal = HorizontalAlignment.Right;
					break;

				case Configuration.VirtualKeyboardFloatingPosition.BottomLeft:
					vertical = VerticalAlignment.Bottom;
					horizontal = HorizontalAlignment.Left;
					break;

				case Configuration.VirtualKeyboardFloatingPosition.BottomCenter:
					vertical = VerticalAlignment.Bottom;
					horizontal = HorizontalAlignment.Center;
					break;

				case Configuration.VirtualKeyboardFloatingPosition.BottomRight:
					vertical = VerticalAlignment.Bottom;
					horizontal = HorizontalAlignment.Right;
					break;
			}

			var workArea = this.areasModule.WorkArea.Bounds;

			var offset = this.config.Ui.VirtualKeyboard.FloatingOffset.ToPixels( false );

			switch ( horizontal )
			{
				case HorizontalAlignment.Left:
					this.DpiAwareLeft = workArea.Left + offset.X;
					break;

				case HorizontalAlignment.Center:
					this.DpiAwareLeft = workArea.Left + (workArea.Width / 2) - (this.DpiAwareActualWidth / 2) + offset.X;
					break;

				case HorizontalAlignment.Right:
					this.DpiAwareLeft = workArea.Right - this.DpiAwareActualWidth + offset.X;
					break;
			}

			switch ( vertical )
			{
				case VerticalAlignment.Top:
					this.DpiAwareTop = workArea.Top - offset.Y;
					break;

				case VerticalAlignment.Center:
					this.DpiAwareTop = workArea.Top + (workArea.Height / 2) - (this.DpiAwareActualHeight / 2) - offset.Y;
					break;

				case VerticalAlignment.Bottom:
					this.DpiAwareTop = workArea.Bottom - this.DpiAwareActualHeight - offset.Y;
					break;
			}
		}

		#endregion Helper Functions

		#region Event Handlers

		/// <summary>
		/// Handles the <see cref="VirtualKeyboardView.LocationChanged" /> event.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
		private void OnPositionChanged( object sender, EventArgs e )
		{
			this.UpdatePositionFromArea();
		}

		/// <summary>
		/// Handles the <see cref="VirtualKeyboardView.SizeChanged" /> event.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The <see cref="SizeChangedEventArgs" /> instance containing the event data.</param>
		private void OnSizeChanged( object sender, SizeChangedEventArgs e )
		{
			this.UpdateBounds();

			if ( !this.virtualKeyboardModule.IsDocked )
				this.SetPosition();
		}

		/// <summary>
		/// Executes the specified action on the dispatcher thread if the calling thread is not the Dispatcher thread.
		/// </summary>
		/// <param name="action">The action to execute on the dispatcher thread.</param>
		private void Dispatch( Action action )
		{
			if ( this.Dispatcher.CheckAccess() )
				action();
			else
				this.Dispatcher.InvokeAsync( action );
		}

		/// <summary>
		/// Handles the <see cref="VirtualKeyboardView.PreviewMouseDown" /> event of a keyboard key.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
		private void OnKeyMouseDown( object sender, System.Windows.Input.MouseButtonEventArgs e )
		{
			if ( !this.config.Ui.VirtualKeyboard.AllowRepeatingKeys )
				return;

			if ( (sender as FrameworkElement).DataContext is KeyViewModel vm )
				vm.KeyDownCommand.Execute( null );

			e.Handled = true;
		}

		/// <summary>
		/// Handles the <see cref="VirtualKeyboardView.PreviewMouseUp" /> event of a keyboard key.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
		private void OnKeyMouseUp( object sender, System.Windows.Input.MouseButtonEventArgs e )
		{
			if ( !this.config.Ui.VirtualKeyboard.AllowRepeatingKeys )
				return;

			if ( (sender as FrameworkElement).DataContext is KeyViewModel vm )
				vm.KeyUpCommand.Execute( null );

			e.Handled = true;
		}

		/// <summary>
		/// Handles the <see cref="ButtonBase.Click" /> event of a keyboard key.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
		private void OnKeyClick( object sender, RoutedEventArgs e )
		{
			if ( (sender as FrameworkElement).DataContext is KeyViewModel vm )
				vm.KeyDownCommand.Execute( null );

			if ( (sender as FrameworkElement).DataContext is KeyViewModel vm2 )
				vm2.KeyUpCommand.Execute( null );
		}

		/// <summary>
		/// Handles the <see cref="Control.PreviewMouseDoubleClick" /> event of a keyboard key.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
		private void OnKeyMouseDoubleClick( object sender, System.Windows.Input.MouseButtonEventArgs e )
		{
			if ( (sender as FrameworkElement).DataContext is KeyViewModel vm )
				vm.KeyDoubleCommand.Execute( null );
		}

		/// <summary>
		/// Handles the <see cref="VirtualKeyboardView.ExpandModeChanged" /> event.
		/// </summary>
		private void OnExpandModeChanged( GarmeVan.VirtualKeyboard.KeyboardMode _ )
		{
			this.Dispatch( this.UpdateVisibilityAndBounds );
		}

		/// <summary>
		/// Updates the window docking.
		/// </summary>
		private void UpdateDocking()
		{
			// At first, change the visibility of TitleBar and set the Height of the window.
			if ( !this.IsDocked() )
			{
				this.ShowTitleBar = true;
				this.SizeToContent = SizeToContent.WidthAndHeight;

				// Remove restriction rule
				if ( this.restrictionRule != null )
					this.windowAreaRestrictor.RemoveRule( this.restrictionRule );

				// Set WindowPosition Top/Center/Bottom depending on "Config.Ui.VirtualKeyboard.FloatingDefaultPosition"
				this.SetPosition();
				
			}
			else
			{
				this.ShowTitleBar = false;
				this.SizeToContent = SizeToContent.Height;

				// Add restriction rule
				if ( this.restrictionRule != null && !this.windowAreaRestrictor.Rules.Contains( this.restrictionRule ) )
					this.windowAreaRestrictor.AddRule( this.restrictionRule );
			}
		}

		/// <summary>
		/// Handles the <see cref="VirtualKeyboardView.EnabledChanged" /> event.
		/// </summary>
		private void OnEnabledChanged( bool _ )
		{
			this.Dispatch( this.UpdateVisibilityBoundsAndDocking );
		}

		/// <summary>
		/// Handles the <see cref="VirtualKeyboardView.DockModeChanged" /> event.
		/// </summary>
		private void OnDockModeChanged()
		{
			this.Dispatch( this.UpdateDocking );
		}

		private void SetPositionAfterSizeChanged( object sender, SizeChangedEventArgs e )
		{
			this.SizeChanged -= this.SetPositionAfterSizeChanged;

			if ( !this.virtualKeyboardModule.Enabled )
				return;

			if ( this.virtualKeyboardModule.IsDocked )
				return;

			this.SetPosition();
		}

		#endregion Event Handlers

		#region Helper Functions

		/// <summary>
		/// Moves the docked window to the bounds of <see cref="VirtualKeyboardView.area"/>.
		/// </summary>
		private void UpdatePositionFromArea()
		{
			if ( !this.IsDocked() || !this.ShouldShowVirtualKeyboard() )
				return;

			var bounds			= this.area.Bounds;
			this.DpiAwareWidth	= bounds.Width;
			this.DpiAwareLeft	= bounds.Left;
			this.DpiAwareTop	= bounds.Top;
		}

		/// <summary>
		/// Update the visibility of <see cref="VirtualKeyboardView" /> and the bounds of its area.
		/// </summary>
		private void UpdateVisibilityAndBounds()
		{
			this.UpdateVisibility();
			this.UpdateBounds();
		}

		/// <summary>
		/// Update the visibility of <see cref="VirtualKeyboardView" />, the bounds of its area and the docking.
		/// </summary>
		private void UpdateVisibilityBoundsAndDocking()
		{
			this.UpdateVisibility();
			this.UpdateBounds();
			this.UpdateDocking();
		}

		/// <summary>
		/// Update the bounds of <see cref="VirtualKeyboardView.area"/>.
		/// </summary>
		private void UpdateBounds()
		{
			var newSize = this.ShouldShowVirtualKeyboard() && this.IsDocked()
				? new Unit1D( this.DpiAwareActualHeight, UnitMode.Pixel )
				: Unit1D.Empty;

			this.area.Size	= newSize;
		}

		/// <summary>
		/// Update the visibility of <see cref="VirtualKeyboardView" />.
		/// </summary>
		private void UpdateVisibility()
		{
			bool isVisible = this.ShouldShowVirtualKeyboard();

			if ( isVisible == this.IsVisible )
				return;

			if ( isVisible )
			{
				this.Show();

				if ( this.firstTimeShow )
				{
					this.firstTimeShow = false;
					this.SetPosition();
				}
			}
			else this.Hide();

		}

		/// <summary>
		/// Workaround for bug: https://developercommunity.visualstudio.com/t/WPF--GESTURE-Needed-to-display-fingerpr/10540463.
		/// </summary>
		private static void DisableTouchDefaultToStylusCoreGesture()
		{
			var tabletDevices = Tablet.TabletDevices;
			if ( tabletDevices.Count > 0 )
			{
				var stylusLogic = typeof( InputManager ).InvokeMember(
					"StylusLogic",
					System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
					binder: null,
					InputManager.Current,
					args: null
				);
				if ( stylusLogic != null )
				{
					var stylusLogicType = stylusLogic.GetType();
					while ( tabletDevices.Count > 0 )
					{
						stylusLogicType.InvokeMember(
							"OnTabletRemoved",
							System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
							binder: null,
							stylusLogic,
							args: new object[] { 0U }
						);
					}
				}
			}
		}

#endregion Helper Functions
	}
}
