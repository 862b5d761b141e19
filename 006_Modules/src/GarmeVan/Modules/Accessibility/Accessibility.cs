/*
 * Exposes accessibility settings (color filter, display brightness, work-area reduction, an
 * accessibility button and a menu) as properties that pass each change to the injected
 * collaborators and raise the matching event only when the value differs. The magnification and
 * screen reader systems are built from the container and registered with the message handler.
 * Dispose releases them along with the color filter handler. One lock serialises the work-area and
 * menu state. Brightness and button visibility take no lock, and the color filter's locking lives
 * in its handler.
 */
using System;
using DryIoc;
using JsonRPC;
using GarmeVan.Configuration;
using GarmeVan.Magnifier;
using GarmeVan.Modules.Contracts.Accessibility;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Displays;
using GarmeVan.Modules.Contracts.UI.Dialogs;

namespace GarmeVan.Modules.Accessibility
{
    public class Accessibility : IAccessibility, IDisposable
    {
        /// <summary>
        /// The handler reads the current registry state when it is constructed, so ColorFilter
        /// starts from whatever filter is already active.
        /// </summary>
        private readonly ColorFilterModeHandler _colorFilterHandler = new ColorFilterModeHandler();
        private readonly object _lockObject = new object();
        private readonly IMagnification _magnificationSystem;
        private readonly IScreenReaderSystem _screenReaderSystem;
        private readonly IDialogs _dialogs;
        private readonly IDisplays _displays;
        private readonly IAreas _areas;
        private readonly GarmeVanConfig _config;
        private bool _reduceWorkArea = false;
        /// <summary>
        /// Null means brightness was never set or was reset; the getter then reports 1.
        /// </summary>
        private float? _brightness;
        private INoResultDialog _menu;

        public Accessibility(IMessageHandler messageHandler, IContainer container, IDialogs dialogs, IAreas areas,
            IDisplays displays, GarmeVanConfig config)
        {
            _dialogs = dialogs;
            _areas = areas;
            _displays = displays;
            _config = config;
            _magnificationSystem = container.New<MagnificationSystem>();
            _screenReaderSystem = container.New<ScreenReaderSystem>();
            messageHandler.RegisterInstance(_magnificationSystem);
            messageHandler.RegisterInstance(_screenReaderSystem);
        }

        #region IAccessibility

        #region ColorFilter

        public ColorFilter ColorFilter
        {
            get => _colorFilterHandler.ColorFilter;
            set
            {
                if (value == ColorFilter) return;
                _colorFilterHandler.ColorFilter = value;
                ColorFilterChanged?.Invoke(ColorFilter);
            }
        }

        public event AccessibilityValueChangedEventHandler<ColorFilter> ColorFilterChanged;

        #endregion

        #region Brightness

        public float Brightness
        {
            get => _brightness ?? 1;
            set
            {
                // This compares against the nullable field, not the getter, so a first set to 1
                // differs from null and is still pushed to the displays and announced.
                if (value == _brightness) return;
                _brightness = value;
                _displays.Brightness = value;
                BrightnessChanged?.Invoke(Brightness);
            }
        }

        public void ResetBrightness()
        {
            // Reset acts only if a value was set, and then restores the displays to 1, which is
            // the same value the getter reports afterwards.
            if (!_brightness.HasValue) return;
            _brightness = null;
            _displays.Brightness = 1;
            BrightnessChanged?.Invoke(Brightness);
        }

        public bool CanControlBrightness => _displays.CanControlBrightness;
        public event AccessibilityValueChangedEventHandler<float> BrightnessChanged;

        #endregion

        #region WorkArea

        public event AccessibilityValueChangedEventHandler<bool> ReduceWorkAreaChanged;

        #endregion

        public IMagnification Magnification => _magnificationSystem;

        public IScreenReaderSystem ScreenReader => _screenReaderSystem;

        public bool ReduceWorkArea
        {
            get => _reduceWorkArea;
            set
            {
                // The lock makes the compare and the write atomic, so two concurrent sets cannot
                // both change the reducer.
                lock (_lockObject)
                {
                    if (_reduceWorkArea == value) return;

                    _reduceWorkArea = value;
                    // When enabled, the size is the configured factor taken as a percentage; when
                    // disabled, Unit1D.Empty is used.
                    _areas.WorkAreaReducer.Size = _reduceWorkArea
                        ? new Unit1D(_config.Accessibility.WorkAreaReducer.Factor, UnitMode.Percentage)
                        : Unit1D.Empty;
                }

                // The event is raised after the lock is released, so handlers run without holding
                // it.
                ReduceWorkAreaChanged?.Invoke(_reduceWorkArea);
            }
        }

        public bool IsAccessibilityButtonVisible
        {
            // Visibility is read from whatever AccessibilityButton dialog is found; if none
            // exists, the result is false.
            get => _dialogs.FindDialog<GarmeVan.Modules.UI.Dialogs.Electron.AccessibilityButton>()?.IsVisible ?? false;
            set
            {
                if (value == IsAccessibilityButtonVisible) return;

                // CreateAccessibilityButton is called for both showing and closing; the earlier
                // comparison skips the call when the state would not change.
                var accessibilityButton = _dialogs.CreateAccessibilityButton();
                if (value)
                    accessibilityButton.Show();
                else
                    accessibilityButton.Close();

                IsAccessibilityButtonVisibleChanged?.Invoke(value);
            }
        }

        public event AccessibilityValueChangedEventHandler<bool> IsAccessibilityButtonVisibleChanged;

        public INoResultDialog ShowMenu(AccessibilityMenuDialogSettings settings = null)
        {
            lock (_lockObject)
            {
                // Each call replaces _menu, so IsMenuVisible and Hide always refer to the most
                // recently shown menu.
                _menu = _dialogs.ShowAccessibilityMenu(settings);
                // The false event comes from this continuation when the dialog hides, under the
                // same lock, rather than from the IsMenuVisible setter.
                _menu.WhenHidden().ContinueWith(a =>
                {
                    lock (_lockObject)
                    {
                        MenuVisibilityChanged?.Invoke(false);
                    }
                });
                MenuVisibilityChanged?.Invoke(true);
                return _menu;
            }
        }

        public bool IsMenuVisible
        {
            get => _menu?.IsVisible ?? false;
            set
            {
                lock (_lockObject)
                {
                    // ShowMenu takes this lock again on the same thread, which C# monitor locks
                    // allow.
                    if (IsMenuVisible == value) return;

                    if (value)
                    {
                        ShowMenu();
                        return;
                    }

                    // Hiding raises no event here; the WhenHidden continuation attached in
                    // ShowMenu reports false once the menu is hidden.
                    _menu?.Hide();
                }
            }
        }

        public event AccessibilityValueChangedEventHandler<bool> MenuVisibilityChanged;

        #endregion

        /// <summary>
        /// The handler's Dispose runs its external process once more before the two systems are
        /// released.
        /// </summary>
        public void Dispose()
        {
            _colorFilterHandler.Dispose();
            _magnificationSystem.Dispose();
            _screenReaderSystem.Dispose();
        }
    }
}
