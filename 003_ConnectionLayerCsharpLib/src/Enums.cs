/*
 * Defines the integer codes exchanged with the native POS adapter as enums, with a
 * DescriptionAttribute text on each member, plus an extension method that reads that text back
 * through reflection. PaxLibApi casts the adapter's raw integers to MobilePosAdapterEvent,
 * MobilePosStatus and MobilePosSoftwareUpdateResult, so the numeric values here must match what
 * the native side returns. BankHost goes the other way, as an argument to the adapter's Dll call,
 * and carries a custom TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Reflection;


namespace Connection.Layer.Csharp.Lib.src
{
    /// <summary>
    /// Values follow the integer returned by MobilePosAdapter_getEvent; PaxLibApi waits for one
    /// member after each command, e.g. 3 (DLLCOMPLETED) after Dll and 4 (PAYMENTCOMPLETED) after
    /// Payment or PaymentCashback.
    /// </summary>
    public enum MobilePosAdapterEvent
    {
        /// <summary>
        /// 0 is also what default(MobilePosAdapterEvent) gives, so an unset value reads as NoEvent.
        /// </summary>
        [Description("MobilePosAdapterEvent.NoEvent")]
        MOBILE_POS_ADAPTER_EVENT_NO_EVENT = 0,
        
        [Description("MobilePosAdapterEvent.Started")]
        MOBILE_POS_ADAPTER_EVENT_STARTED = 1,
        
        [Description("MobilePosAdapterEvent.PosConnection")]
        MOBILE_POS_ADAPTER_EVENT_POSCONNECTION = 2,
        
        [Description("MobilePosAdapterEvent.DllCompleted")]
        MOBILE_POS_ADAPTER_EVENT_DLLCOMPLETED = 3,
        
        [Description("MobilePosAdapterEvent.PaymentCompleted")]
        MOBILE_POS_ADAPTER_EVENT_PAYMENTCOMPLETED = 4,
        
        [Description("MobilePosAdapterEvent.ReversalCompleted")]
        MOBILE_POS_ADAPTER_EVENT_REVERSALCOMPLETED = 5,
        
        [Description("MobilePosAdapterEvent.RefundCompleted")]
        MOBILE_POS_ADAPTER_EVENT_REFUNDCOMPLETED = 6,
        
        [Description("MobilePosAdapterEvent.TotalCompleted")]
        MOBILE_POS_ADAPTER_EVENT_TOTALCOMPLETED = 7,
        
        [Description("MobilePosAdapterEvent.ClearCompleted")]
        MOBILE_POS_ADAPTER_EVENT_CLEARCOMPLETED = 8,
        
        [Description("MobilePosAdapterEvent.CloseSessionCompleted")]
        MOBILE_POS_ADAPTER_EVENT_CLOSESESSIONCOMPLETED = 9,
        
        [Description("MobilePosAdapterEvent.DataAcquisitionCompleted")]
        MOBILE_POS_ADAPTER_EVENT_DATAACQUISITIONCOMPLETED = 10,
        
        [Description("MobilePosAdapterEvent.SendFileToPosCompleted")]
        MOBILE_POS_ADAPTER_EVENT_SENDFILETOPOSCOMPLETED = 11,
        
        [Description("MobilePosAdapterEvent.CardInteractionCompleted")]
        MOBILE_POS_ADAPTER_EVENT_CARDINTERACTIONCOMPLETED = 12,
        
        [Description("MobilePosAdapterEvent.PosSoftwareUpdateCompleted")]
        MOBILE_POS_ADAPTER_EVENT_POSSOFTWAREUPDATECOMPLETED = 13,
        
        /// <summary>
        /// Disconnect waits for this event, since there is no separate disconnect-completed member.
        /// </summary>
        [Description("MobilePosAdapterEvent.StatusChanged")]
        MOBILE_POS_ADAPTER_EVENT_STATUSCHANGED = 14,
        
        [Description("MobilePosAdapterEvent.ReadNationalCardCompleted")]
        MOBILE_POS_ADAPTER_EVENT_READNATIONALCARDCOMPLETED = 15,
        
        /// <summary>
        /// Shared completion event for PreAuthorization, IntegrativeAuthorization,
        /// ClosePreAuthorization and MitPreAuthorization, which all read the same result getter
        /// afterwards.
        /// </summary>
        [Description("MobilePosAdapterEvent.PreAuthorizationCompleted")]
        MOBILE_POS_ADAPTER_EVENT_PREAUTHORIZATIONDCOMPLETED = 16,
        
        [Description("MobilePosAdapterEvent.NotificationCompleted")]
        MOBILE_POS_ADAPTER_EVENT_NOTIFICATION = 17
    }

    /// <summary>
    /// SoftwareUpdate checks the native integer with Enum.IsDefined, so only 0 to 5 pass through as
    /// themselves; any other value is reported as Failed (0).
    /// </summary>
    public enum MobilePosSoftwareUpdateResult
    {
        [Description("MobilePosSoftwareUpdateResult.Failed")]
        POS_SOFTWARE_UPDATE_RESULT_FAILED = 0,
        
        [Description("MobilePosSoftwareUpdateResult.Success")]
        POS_SOFTWARE_UPDATE_RESULT_SUCCESS = 1,
        
        [Description("MobilePosSoftwareUpdateResult.RestartRequired")]
        POS_SOFTWARE_UPDATE_RESULT_RESTART_REQUIRED = 2,
        
        [Description("MobilePosSoftwareUpdateResult.NotStarted")]
        POS_SOFTWARE_UPDATE_RESULT_NOT_STARTED = 3,
        
        [Description("MobilePosSoftwareUpdateResult.NotFound")]
        POS_SOFTWARE_UPDATE_RESULT_NOT_FOUND = 4,
        
        /// <summary>
        /// This description does not follow the Type.Member form of its siblings, so StringValueOf
        /// returns "MobilePosSwParseFail" for 5.
        /// </summary>
        [Description("MobilePosSwParseFail")]
        POS_SOFTWARE_UPDATE_PARSE_FAIL=5
    }

    public enum MobilePosCommunicationType
    {
        [Description("MobilePosCommunicationType.Unknown")]
        MOBILE_POS_COMMUNICATION_TYPE_UNKNOWN = 0,
        
        [Description("MobilePosCommunicationType.Ip")]
        MOBILE_POS_COMMUNICATION_TYPE_IP = 1,
        
        [Description("MobilePosCommunicationType.UsbCradle")]
        MOBILE_POS_COMMUNICATION_TYPE_USB_CRADLE = 2,
        
        [Description("MobilePosCommunicationType.UsbCdc")]
        MOBILE_POS_COMMUNICATION_TYPE_USB_CDC = 3,
        
        [Description("MobilePosCommunicationType.Usb")]
        MOBILE_POS_COMMUNICATION_TYPE_USB = 4
    }

    /// <summary>
    /// GetPosStatus casts the native status to this enum and returns the member name, not the
    /// Description text.
    /// </summary>
    public enum MobilePosStatus
    {
        [Description("MobilePosStatus.ConnectedOnline")]
        MOBILE_POS_STATUS_CONNECTED_ONLINE = 0,
        
        [Description("MobilePosStatus.ConnectedOffline")]
        MOBILE_POS_STATUS_CONNECTED_OFFLINE = 1,
        
        [Description("MobilePosStatus.Busy")]
        MOBILE_POS_STATUS_BUSY = 2,
        
        [Description("MobilePosStatus.NotConnected")]
        MOBILE_POS_STATUS_NOT_CONNECTED = 3,
        
        [Description("MobilePosStatus.PosPresent")]
        MOBILE_POS_STATUS_POS_PRESENT = 4,
        
        [Description("MobilePosStatus.PosNotPresent")]
        MOBILE_POS_STATUS_POS_NOT_PRESENT = 5,

        /// <summary>
        /// For 6, GetPosStatus returns "EmvApplicationSelection", because the member name here has
        /// no upper-case prefix.
        /// </summary>
        [Description("MobilePosStatus.EmvApplicationSelection")]
        EmvApplicationSelection = 6,
    }

    namespace Model
    {
        /// <summary>
        /// StringValueOf does not go through this converter; it reads the DescriptionAttribute
        /// directly.
        /// </summary>
        [TypeConverter(typeof(EnumStringDescriptionTypeConverter))]
        public enum BankHost
        {
            /// <summary>
            /// AUTO (0) is described as plain "BankHost", with no member suffix.
            /// </summary>
            [Description("BankHost")]
            BANK_HOST_AUTO = 0,
            
            [Description("BankHost.First")]
            BANK_HOST_FIRST = 1,
            
            [Description("BankHost.Debit")]
            BANK_HOST_DEBIT = 2,
            
            [Description("BankHost.Credit")]
            BANK_HOST_CREDIT = 3,
            
            [Description("BankHost.Business")]
            BANK_HOST_BUSINESS = 4,
            
            [Description("BankHost.Desync")]
            BANK_HOST_DESYNC = 5,
            
            [Description("BankHost.Investment")]
            BANK_HOST_INVESTMENT = 6,
            
            [Description("BankHost.Fine")]
            BANK_HOST_FINE = 7,
            
            [Description("BankHost.Loan")]
            BANK_HOST_LOAN = 8,
            
            [Description("BankHost.Car")]
            BANK_HOST_CAR = 9,
            
            [Description("BankHost.TaxDeduct")]
            BANK_HOST_TAXDEDUCT = 10,
            
            [Description("BankHost.Confirmed")]
            BANK_HOST_CONFIRMED = 11

        }
    }
    public static class EnumHelper
    {
        /// <summary>
        /// Extension on System.Enum that returns the DescriptionAttribute text of the value's
        /// field, the member name when the field has no description, or null when the value is null
        /// or matches no declared member.
        /// </summary>
        public static string StringValueOf(this Enum value)
        {
            if (value == null)
            {
                return null;
            }

            // ToString gives the member name for a declared value, e.g. "BANK_HOST_DEBIT", which
            // GetField resolves to that public static field; for an undeclared value such as
            // (BankHost)42 it gives "42", no field matches, and the method ends at the final
            // return null.
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field != null)
            {
                // Passing false reads only the attributes placed on this field itself.
                DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                // Uses the first attribute's text, e.g. BANK_HOST_DEBIT gives "BankHost.Debit"; a
                // member with no Description falls back to its name.
                return attributes.Length > 0 ? attributes[0].Description : value.ToString();
            }

            // Callers must therefore handle null for undeclared numeric values as well as for a
            // null argument.
            return null;
        }
       
    }


}
