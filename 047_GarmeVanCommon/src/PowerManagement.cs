/*
 * Changes settings of the active Windows power scheme and can later put back what was there
 * before. Callers record target values with Set. Apply writes each one to the AC value index of
 * the active scheme and remembers the machine's earlier value the first time it does so. Revoke
 * writes those remembered values back. Each setting's subgroup and setting GUIDs come from a
 * PowerManagementSettingGuidAttribute on its enum member, and Apply and Revoke both return the
 * settings that could not be read or written.
 */
namespace GarmeVan.Common
{
    using System.Collections.Generic;
    using System.Linq;

    using Vanara.PInvoke;
    using Vanara.Extensions;
    using Vanara.InteropServices;

    using System;

    public class PowerManagementSettingGuidAttribute : Attribute
    {
        public readonly Guid Guid;
        public readonly Guid SubGroup;

        public PowerManagementSettingGuidAttribute(string subGroup, string guid)
        {
            this.SubGroup = new Guid(subGroup);
            this.Guid = new Guid(guid);
        }

        public static PowerManagementSettingGuidAttribute From(PowerManagementSetting setting)
        {
            var enumType = typeof(PowerManagementSetting);
            // Finds the enum member named like the value and returns its first attribute of this
            // type; a member without the attribute throws instead of returning null.
            return (PowerManagementSettingGuidAttribute)enumType.GetMember(setting.ToString()).FirstOrDefault(m => m.DeclaringType == enumType).GetCustomAttributes(typeof(PowerManagementSettingGuidAttribute), false)[0];
        }
    }

    public class PowerManagement
    {
        private readonly Dictionary<PowerManagementSetting, PowerManagementSettingValue> _settings
            = new Dictionary<PowerManagementSetting, PowerManagementSettingValue>();

        public PowerManagement()
        {
        }

        public void Set(PowerManagementSetting setting, uint value)
        {
            // Calling Set again for the same setting only replaces the target value and keeps any
            // previous value that Apply has already captured.
            if (!_settings.TryGetValue(setting, out var settingValue))
            {
                settingValue = new PowerManagementSettingValue();
                _settings.Add(setting, settingValue);
            }

            settingValue.Value = value;
        }

        public PowerManagementSetting[] Apply()
        {
            return this.ApplyRevoke(false);
        }

        public PowerManagementSetting[] Revoke()
        {
            return this.ApplyRevoke(true);
        }

        // https://docs.microsoft.com/en-us/windows/win32/power/powerread-acvalueindex
        // https://docs.microsoft.com/en-us/windows/win32/power/powerwrite-acvalueindex
        // https://docs.microsoft.com/en-us/windows/win32/power/powergetactivescheme
        // https://docs.microsoft.com/en-us/windows/win32/power/powersetactivescheme
        private PowerManagementSetting[] ApplyRevoke(bool revoke)
        {
            List<PowerManagementSetting> unsupported = new List<PowerManagementSetting>();

            foreach (var setting in _settings)
            {
                var powerSettingEnum = setting.Key;
                var powerSettingValue = setting.Value;

                if (revoke)
                {
                    // Settings that were never applied successfully have nothing to restore, so
                    // they are skipped and are not reported as unsupported either.
                    if (!powerSettingValue.OldValue.HasValue)
                        continue;
                }

                var atts = PowerManagementSettingGuidAttribute.From(powerSettingEnum);

                if (this.Apply_Revoke(atts.SubGroup, atts.Guid, revoke ? powerSettingValue.OldValue.Value : powerSettingValue.Value, out uint savedValueFromMachine))
                {
                    if (revoke)
                    {
                        // Clearing the saved value after a successful restore lets a later Apply
                        // capture the machine's value afresh.
                        powerSettingValue.OldValue = null;
                    }
                    else
                    {
                        if (!powerSettingValue.OldValue.HasValue) // Not Null then we are replacing the Power State, and we don't want to throw out the OldValue
                            powerSettingValue.OldValue = savedValueFromMachine;
                    }
                }
                else
                {
                    unsupported.Add(powerSettingEnum);
                }
            }

            return unsupported.ToArray();
        }

        private bool Apply_Revoke(Guid subGroup, Guid powerGuid, uint value, out uint savedValue /*OldValue*/)
        {
            savedValue = 0;
            // Returns true only if the active scheme is found, the current AC value reads with
            // result 0 and the new value writes with result 0. savedValue holds the value read
            // before the write and stays 0 if the read is not reached. The same scheme is then
            // made active again, and the result of that call is not checked.
            if (PowrProf.PowerGetActiveScheme(out Guid schemeGuid).Succeeded)
            {
                if (PowrProf.PowerReadACValueIndex(HKEY.NULL, ref schemeGuid, ref subGroup, ref powerGuid, ref savedValue) == 0)
                {
                    if (PowrProf.PowerWriteACValueIndex(HKEY.NULL, ref schemeGuid, ref subGroup, ref powerGuid, value) != 0)
                        return false;
                    PowrProf.PowerSetActiveScheme(HKEY.NULL, ref schemeGuid);

                    return true;
                }
            }

            return false;
        }
    }
}
