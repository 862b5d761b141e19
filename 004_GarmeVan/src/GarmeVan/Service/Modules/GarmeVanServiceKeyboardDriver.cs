/*
 * Wraps a keyboard driver access object behind a service interface and logs each call. The
 * constructor creates the driver object and at once logs its startup state. Every command passes
 * through ExecuteKeyboardCommand, which logs the start, runs the driver action, and then logs
 * either the error or the completion. Exceptions thrown inside that action are logged and not
 * rethrown. The two combo-array setters skip the update when the leading non-empty entries already
 * match the driver's. Otherwise they log each combo and then hand the whole array to the driver.
 */
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.KeyboardDriver;
using System;
using System.Linq;
using System.Text;

namespace GarmeVan.Service.Modules
{
    public sealed class GarmeVanServiceKeyboardDriver : IGarmeVanServiceKeyboardDriver
    {
        /// <summary>
        /// The single driver object, created in the constructor, that every property and command
        /// delegates to.
        /// </summary>
        private readonly KeyboardDriverForAdminAccess _keyboardDriverForAdminAccess;
        private readonly IGarmeVanServiceLogger _logger;

        /// <summary>
        /// The logger is assigned before LogState runs, because LogState writes through it.
        /// </summary>
        public GarmeVanServiceKeyboardDriver(IGarmeVanServiceLogger logger)
        {
            _keyboardDriverForAdminAccess = new KeyboardDriverForAdminAccess();
            _logger = logger;
            LogState();
        }

        #region helper methods

        /// <summary>
        /// Reads the driver's active and startup-block flags. Any exception from those reads is
        /// logged as an error, so it does not escape the constructor.
        /// </summary>
        private void LogState()
        {
            try
            {
                // An inactive driver only produces a warning. Construction still completes and
                // commands can still be called.
                if (false == IsGarmeVanDriverActive)
                {
                    _logger.Warn("GarmeVan keyboard driver is not active!!!", nameof(GarmeVanServiceKeyboardDriver));
                }

                if (IsFullKeyboardBlockOnStartup)
                {
                    _logger.Info("Number of full keyboard block instances is greater than zero.", nameof(GarmeVanServiceKeyboardDriver));
                }
            }
            catch (Exception exp)
            {
                _logger.Error($"An error occured while checking state at startup! Error: {exp}", nameof(GarmeVanServiceKeyboardDriver));
            }
        }

        #endregion

        #region Properties
        public bool IsGarmeVanDriverActive => _keyboardDriverForAdminAccess.IsDriverActive;

        public bool IsFullKeyboardBlockOnStartup => _keyboardDriverForAdminAccess.IsFullKeyboardBlockOnStartup;

        #endregion

        #region Methods
        public void EnableFullKeyboardBlock()
        {
            ExecuteKeyboardCommand("Enabling full keyboard block.", _keyboardDriverForAdminAccess.EnableFullKeyboardBlock);
        }

        public void DisableFullKeyboardBlock()
        {
            ExecuteKeyboardCommand("Disable full keyboard block.", _keyboardDriverForAdminAccess.DisableFullKeyboardBlock);
        }

        public void EnableFullKeyboardBlockOnStartup()
        {
            ExecuteKeyboardCommand("Enabling full keyboard block on startup.", _keyboardDriverForAdminAccess.EnableFullKeyboardBlockOnStartup);
        }

        public void DisableFullKeyboardBlockOnStartup()
        {
            ExecuteKeyboardCommand("Disable full keyboard block on startup.", _keyboardDriverForAdminAccess.DisableFullKeyboardBlockOnStartup);
        }

        public void EnableSpecializedBlocking()
        {
            // The AppendLine after the header makes each combo start on its own line.
            var enableSpecializedBlockingMsgBuilder = new StringBuilder("Enabling specialized blocking for following key combos.");
            enableSpecializedBlockingMsgBuilder.AppendLine();

            foreach (var keyCombo in _keyboardDriverForAdminAccess.SpecializedKeyBlockCombos)
            {
                string comboText = keyCombo.ToString();
                // Combos whose text is null or empty are left out of the log. This only affects
                // the message, not what the driver blocks.
                if (String.IsNullOrEmpty(comboText) == false)
                    enableSpecializedBlockingMsgBuilder.AppendLine(@"   * " + comboText);
            }

            // TrimEnd drops the newline left by the last AppendLine. The log is written before the
            // command and outside its try block, so a failure while building it is not caught
            // here.
            _logger.Info(enableSpecializedBlockingMsgBuilder.ToString().TrimEnd(), nameof(GarmeVanServiceKeyboardDriver));
            ExecuteKeyboardCommand("Enabling specialized blocking for defined key combos.", _keyboardDriverForAdminAccess.EnableSpecializedBlocking);
        }

        public void DisableSpecializedBlocking()
        {
            ExecuteKeyboardCommand("Disable specialized blocking for defined key combos.", _keyboardDriverForAdminAccess.DisableSpecializedBlocking);
        }

        public void LoadDefaultDriverSettings()
        {
            ExecuteKeyboardCommand("Loading default keyboard driver setting (daba stored in memory).", _keyboardDriverForAdminAccess.LoadDefaultDriverSettings);
        }

        public void ReloadDriverSettingsFromRegistry()
        {
            ExecuteKeyboardCommand("Loading settings from registry.", _keyboardDriverForAdminAccess.ReloadDriverSettingsFromRegistry);
        }

        public KeyCombo[] SpecializedKeyBlockCombos
        {
            get
            {
                return _keyboardDriverForAdminAccess.SpecializedKeyBlockCombos;
            }
            set
            {
                // Compares only up to the first empty combo in each array. For example, a current
                // array of [A, B, empty, C] and a new value of [A, B, empty] both reduce to [A,
                // B], so the setter returns without writing anything.
                if (_keyboardDriverForAdminAccess.SpecializedKeyBlockCombos.TakeWhile(e => !e.IsEmpty).SequenceEqual(value.TakeWhile(e => !e.IsEmpty)))
                    return;

                var updateBlockingSettingsMsgBuilder = new StringBuilder("Updating specialized blocking settings for following key combos.");
                updateBlockingSettingsMsgBuilder.AppendLine();

                // Every entry of value with non-empty text is logged, including entries after the
                // first empty one.
                foreach (var keyCombo in value)
                {
                    string comboText = keyCombo.ToString();
                    if (String.IsNullOrEmpty(comboText) == false)
                        updateBlockingSettingsMsgBuilder.AppendLine(@"   * " + comboText);
                }

                _logger.Info(updateBlockingSettingsMsgBuilder.ToString().TrimEnd(), nameof(GarmeVanServiceKeyboardDriver));
                ExecuteKeyboardCommand("Updating specialized blocking settings in keyboard driver.", () =>
                {
                    // The full array is assigned, not only the prefix that was compared.
                    _keyboardDriverForAdminAccess.SpecializedKeyBlockCombos = value;
                });
            }
        }

        /// <summary>
        /// Read-only pass-through of the driver's default emergency combos, with no logging.
        /// </summary>
        public KeyCombo[] DefaultEmergencyKeyCombos => _keyboardDriverForAdminAccess.DefaultEmergencyKeyCombos;

        public KeyCombo[] EmergencyKeyCombos
        {
            get
            {
                return _keyboardDriverForAdminAccess.EmergencyKeyCombos;
            }
            set
            {
                // Uses the same prefix-up-to-first-empty comparison as SpecializedKeyBlockCombos,
                // so a change only after the first empty entry is not written.
                if (_keyboardDriverForAdminAccess.EmergencyKeyCombos.TakeWhile(e => !e.IsEmpty).SequenceEqual(value.TakeWhile(e => !e.IsEmpty)))
                    return;

                var updateEmergencyKeyCombosMsgBuilder = new StringBuilder("Updating list of emergency key combos.");
                updateEmergencyKeyCombosMsgBuilder.AppendLine();

                foreach (var keyCombo in value)
                {
                    var comboText = keyCombo.ToString();
                    if (String.IsNullOrEmpty(comboText) == false)
                        updateEmergencyKeyCombosMsgBuilder.AppendLine(@"   * " + comboText);
                }

                _logger.Info(updateEmergencyKeyCombosMsgBuilder.ToString().TrimEnd(), nameof(GarmeVanServiceKeyboardDriver));
                ExecuteKeyboardCommand("Updating emergency key combo settings in keyboard driver.", () =>
                {
                    _keyboardDriverForAdminAccess.EmergencyKeyCombos = value;
                });
            }
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Logs the message first, runs the action, then logs either the error or the message
        /// followed by the completion suffix.
        /// </summary>
        private void ExecuteKeyboardCommand(string message, Action keyboardDriverAction)
        {
            _logger.Info(message, nameof(GarmeVanServiceKeyboardDriver));
            try
            {
                keyboardDriverAction();
            }
            catch (Exception exp)
            {
                _logger.Error($"An error occured while '{message}'. Error: {exp}", nameof(GarmeVanServiceKeyboardDriver));
                // Returning here skips the completion log, so a failed command leaves only the
                // start entry and the error entry.
                return;
            }
            _logger.Info(message + " has been completed", nameof(GarmeVanServiceKeyboardDriver));
        }

        #endregion
    }
}
