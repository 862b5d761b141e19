/*
 * Registers a new keyboard-emulating input device by listening to keystrokes reported by a
 * KeyboardActivityMonitor. Construction starts a scan that subscribes to the monitor's
 * DataGenerated event and waits for the first valid key-up. It then keeps listening until half a
 * second passes with no further key, and keeps the device id and key code of the last key seen.
 * The results go into bindable properties whose setters also notify the visibility properties and
 * the Add command that depend on them. Add completes the dialog with an "EmulatedKeyboard"
 * registration, and Cancel stops any running scan through the shared cts field and completes with
 * null.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using System.Windows.Forms;
using GarmeVan.Modules.Devices;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Startup.Sensors;
using GarmeVan.WPF.ViewModels;

namespace GarmeVan.Startup.Ui.ViewModels.Dialogs
{
    public sealed class NewInputDeviceViewModel : DialogBaseViewModel<DeviceRegistrationData>
    {
        #region fields

        private readonly KeyboardActivityMonitor keyboardActivityMonitor;
        /// <summary>
        /// Zero means no device has been detected; HasDeviceVisibility, HasNoDeviceVisibility and
        /// CanExecuteAdd all test for it.
        /// </summary>
        private uint deviceId = 0;
        private bool isScanning;
        private bool isAlphaNumericTerminationChar;
        private string name = string.Empty;
        private bool omitTerminationChar = false;
        private bool useTerminationChar = true;
        private int terminationChar = 0;
        private string terminationCharReadable;

        private SimpleCommand cancelCommand;
        private SimpleCommand scanCommand;
        private SimpleCommand addCommand;

        /// <summary>
        /// Each scan replaces this with its own source and sets it to null when the scan ends, so
        /// DoCancel only cancels a scan that is still running.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        #endregion

        #region ctor

        public NewInputDeviceViewModel(KeyboardActivityMonitor keyboardActivityMonitor, IEnvironment environment = null, ILocalization localization = null,
            ILogger logger = null, GetStringOptions stringOptions = null)
            : base(null, environment, localization, logger, stringOptions)
        {
            this.keyboardActivityMonitor = keyboardActivityMonitor;

            // The scan is started without awaiting, so the constructor returns at once while
            // scanning continues asynchronously.
            InitAsync();
        }

        #endregion
        
        protected override string GetIconFileName() => Constants.ResourceDictionaryGroupName;

        private async Task InitAsync()
        {
            IsScanning = true;
            var firstData = await ScanDeviceAsync();
            if (firstData.HasValue)
            {
                DeviceId = firstData.Value.DeviceId;
                // The key code becomes the termination character, and the readable text depends on
                // its kind: for '5' IsLetterOrDigit is true and the text is "5"; for Enter the
                // localized format gets the Keys name and code 13.
                TerminationChar = (int)firstData.Value.KeyCode;
                IsAlphaNumericTerminationChar = char.IsLetterOrDigit(firstData.Value.Character);
                TerminationCharReadable = IsAlphaNumericTerminationChar
                    ? firstData.Value.Character.ToString().ToUpper(CultureInfo.InvariantCulture)
                    : string.Format(GetString("AdditionalInputInfoReadLayout"), (Keys)TerminationChar, TerminationChar);

                // An alphanumeric last key is taken as part of the data rather than a terminator,
                // so by default it is neither used nor omitted; any other key is used and
                // stripped.
                UseTerminationChar = !IsAlphaNumericTerminationChar;
                OmitTerminationChar = !IsAlphaNumericTerminationChar;
            }
            else
            {
                // Reached when the scan was cancelled or failed, which shows the no-device state
                // and keeps Add disabled.
                DeviceId = 0;
            }
            IsScanning = false;
        }

        private async Task<DeviceInputInfo?> ScanDeviceAsync()
        {
            var isWaitingForMoreData = true;
            DeviceInputInfo? lastGeneratedData = null;
            // Completed by the first accepted input in HandleInput, or cancelled through the token
            // registration below.
            var firstInputTcs = new TaskCompletionSource<DeviceInputInfo>();

            // Stored in the field so DoCancel can cancel this scan; the using block disposes it
            // when the scan ends.
            using (this.cts = new CancellationTokenSource())
            {
                var ct = this.cts.Token;
                using (ct.Register(() => firstInputTcs.TrySetCanceled()))
                {
                    try
                    {
                        keyboardActivityMonitor.DataGenerated += HandleInput;
                        // Waits with no time limit for the first key; cancellation makes this
                        // await throw, and the catch turns that into a null result.
                        await firstInputTcs.Task;

                        // We can never know if the device produces a new event for the same key so we should time out at some point
                        do
                        {
                            // Each pass clears the flag and waits 0.5 s, and HandleInput sets it
                            // again when a key arrives. If a scanner sends 12 keys within 0.2 s,
                            // the first window sees input and loops once more; the next quiet
                            // window ends the loop with the twelfth key kept.
                            isWaitingForMoreData = false;
                            await Task.Delay(TimeSpan.FromSeconds(0.5), ct);
                        } while (isWaitingForMoreData);

                    }
                    catch
                    {
                        // Any exception, including cancellation during the first wait or a delay,
                        // discards the collected input.
                        return null;
                    }
                    finally
                    {
                        // Unsubscribing in finally keeps the handler from staying attached to the
                        // monitor after success, cancellation or error.
                        keyboardActivityMonitor.DataGenerated -= HandleInput;
                        this.cts = null;
                    }
                }
                return lastGeneratedData;
            }

            void HandleInput(DeviceInputInfo info)
            {
                // Only key-up events with a nonzero device id and a non-negative key code are
                // counted; everything else neither resets the quiet window nor completes the first
                // wait.
                if (info.DeviceId == 0 || info.KeyCode < 0 || info.Event != DeviceInputInfoEvent.KeyUp)
                {
                    return;
                }

                // First-ness is taken from whether any input has been stored yet.
                var isFirstInput = !lastGeneratedData.HasValue;
                lastGeneratedData = info;
                isWaitingForMoreData = true;
                if (isFirstInput)
                {
                    // TrySetResult is used so that a completed or cancelled task is left unchanged
                    // instead of throwing.
                    firstInputTcs.TrySetResult(info);
                };
            }
        }
        #region properties

        /// <summary>
        /// These are computed, so they only refresh because the setters of IsScanning, DeviceId and
        /// the termination-char flags raise their names.
        /// </summary>
        public Visibility IsScanningVisibility => IsScanning ? Visibility.Visible : Visibility.Collapsed;
        public Visibility IsNotScanningVisibility => !IsScanning ? Visibility.Visible : Visibility.Collapsed;
        public Visibility HasDeviceVisibility => DeviceId > 0 ? Visibility.Visible : Visibility.Collapsed;
        public Visibility HasNoDeviceVisibility => DeviceId == 0 ? Visibility.Visible : Visibility.Collapsed;
        public Visibility UseTerminationCharVisibility => UseTerminationChar ? Visibility.Visible : Visibility.Collapsed;

        public bool IsScanning
        {
            get { return isScanning; }
            set
            {
                isScanning = value;
                OnPropertyChanged(nameof(IsScanning));
                OnPropertyChanged(nameof(IsScanningVisibility));
                OnPropertyChanged(nameof(IsNotScanningVisibility));
            }
        }

        public bool IsAlphaNumericTerminationChar
        {
            get { return isAlphaNumericTerminationChar; }
            set
            {
                isAlphaNumericTerminationChar = value;
                OnPropertyChanged(nameof(IsAlphaNumericTerminationChar));
                OnPropertyChanged(nameof(UseTerminationCharVisibility));
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
                // Re-evaluates CanExecuteAdd, which depends on the name being non-empty.
                AddCommand.FireChanged();
            }
        }

        public uint DeviceId
        {
            get { return deviceId; }
            set
            {
                deviceId = value;
                OnPropertyChanged(nameof(DeviceId));
                OnPropertyChanged(nameof(HasDeviceVisibility));
                OnPropertyChanged(nameof(HasNoDeviceVisibility));
                // Re-evaluates CanExecuteAdd, which needs a nonzero device id.
                AddCommand.FireChanged();
            }
        }

        public bool OmitTerminationChar
        {
            get { return omitTerminationChar; }
            set
            {
                omitTerminationChar = value;
                OnPropertyChanged(nameof(OmitTerminationChar));
                OnPropertyChanged(nameof(UseTerminationCharVisibility));
            }
        }

        public bool UseTerminationChar
        {
            get { return useTerminationChar; }
            set
            {
                useTerminationChar = value;
                OnPropertyChanged(nameof(UseTerminationChar));
                OnPropertyChanged(nameof(UseTerminationCharVisibility));
            }
        }

        public int TerminationChar
        {
            get { return terminationChar; }
            set
            {
                terminationChar = value;
                OnPropertyChanged(nameof(TerminationChar));
            }
        }

        public string TerminationCharReadable
        {
            get { return terminationCharReadable; }
            set
            {
                terminationCharReadable = value;
                OnPropertyChanged(nameof(TerminationCharReadable));
                OnPropertyChanged(nameof(UseTerminationCharVisibility));
            }
        }

        public override string Title => GetString("AdditionalInputHeadline");
        public string CancelButtonString => GetString("AdditionalInputCancelButton");
        public string AddButtonString => GetString("AdditionalInputAddButton");
        public string ScanDeviceString => GetString("AdditionalInputScanNew");
        public string ScanAgainString => GetString("AdditionalInputScanAgain");

        public string DisplayNameString => GetString("AdditionalInputDisplayName");
        public string DeviceIdString => GetString("AdditionalInputDeviceId");
        public string TerminationCharString => GetString("AdditionalInputTerminationChar");
        public string OmitTerminationCharString => GetString("AdditionalInputOmitTerminationChar");
        public string UseTerminationCharString => GetString("AdditionalInputUseTerminationChar");

        /// <summary>
        /// Commands are created lazily on first access and then reused for every later binding.
        /// </summary>
        public SimpleCommand CancelCommand => cancelCommand ?? (cancelCommand = new SimpleCommand(DoCancel));
        public SimpleCommand ScanCommand => scanCommand ?? (scanCommand = new SimpleCommand(DoScanAsync));
        public SimpleCommand AddCommand => addCommand ?? (addCommand = new SimpleCommand(DoAdd, CanExecuteAdd));

        private void DoCancel(object o)
        {
            cts?.Cancel();
            // Null is passed as the dialog result, the same as when no device is registered.
            CompleteWith(null);
        }

        private async Task DoScanAsync(object o)
        {
            // Rescanning runs the same sequence as construction and overwrites the previous
            // results only when a key is detected; otherwise only DeviceId is reset to 0.
            await InitAsync();
        }

        private void DoAdd(object o)
        {
            // When UseTerminationChar is off, the config gets null even though TerminationChar
            // still holds the scanned key.
            int? terminationChar = null;
            if (UseTerminationChar)
            {
                terminationChar = TerminationChar;
            }

            var data = new DeviceRegistrationData
            {
                Name = Name,
                Type = "EmulatedKeyboard",
                Config = new EmulatedKeyboardConfig
                {
                    DeviceId = DeviceId,
                    TerminationChar = terminationChar,
                    OmitTerminationChar = OmitTerminationChar
                }
            };
            CompleteWith(data);
        }

        private bool CanExecuteAdd(object o)
        {
            // DeviceId is unsigned, so this only rejects 0.
            if (DeviceId <= 0)
            {
                return false;
            }
            // Reads the backing field; a name of only spaces still counts as non-empty.
            return !string.IsNullOrEmpty(name);
        }
        #endregion
    }
}
