/*
 * Sorts bill validator event codes into coarse categories. Inhibit, escrow return, stacker and
 * barcode notices are Status. Failed validation and transport problems are Reject. Jams, a faulty
 * stacker and a faulty anti-string mechanism are FatalError. Pulled-back bills, tampering and opto
 * or string fraud are FraudAttempt.
 */
namespace CCTalk.Devices
{
    public static class BillValidatorEventTypeHelper
    {
        public static BillValidatorEventType FromEventCode(BillValidatorEventCode code)
        {
            switch (code)
            {
                case BillValidatorEventCode.MasterInhibitActive:
                    // Status codes report a condition rather than a failure of the bill in
                    // progress.
                    return BillValidatorEventType.Status;
                case BillValidatorEventCode.BillReturnedFromEscrow:
                    return BillValidatorEventType.Status;
                case BillValidatorEventCode.InvalidBillValidationFail:
                    // Both invalid-bill codes map to Reject, whatever the cause.
                    return BillValidatorEventType.Reject;
                case BillValidatorEventCode.InvalidBillTransportProblem:
                    return BillValidatorEventType.Reject;
                case BillValidatorEventCode.InhibitedBillOnSerial:
                    return BillValidatorEventType.Status;
                case BillValidatorEventCode.InhibitedBillOnDIPSwitch:
                    return BillValidatorEventType.Status;
                case BillValidatorEventCode.BillJammedInTransportUnsafeMode:
                    // Jams in both unsafe and safe transport mode are FatalError.
                    return BillValidatorEventType.FatalError;
                case BillValidatorEventCode.BillJammedInStacker:
                    return BillValidatorEventType.FatalError;
                case BillValidatorEventCode.BillPulledBackwards:
                    // Pulled-back and tamper codes, like the opto and string fraud codes further
                    // down, map to FraudAttempt.
                    return BillValidatorEventType.FraudAttempt;
                case BillValidatorEventCode.BillTamper:
                    return BillValidatorEventType.FraudAttempt;
                case BillValidatorEventCode.StackerOk:
                    return BillValidatorEventType.Status;
                case BillValidatorEventCode.StackerRemoved:
                    return BillValidatorEventType.Status;
                case BillValidatorEventCode.StackerInserted:
                    return BillValidatorEventType.Status;
                case BillValidatorEventCode.StackerFaulty:
                    return BillValidatorEventType.FatalError;
                case BillValidatorEventCode.StackerFull:
                    // A full stacker is Status, while a faulty or jammed stacker is FatalError.
                    return BillValidatorEventType.Status;
                case BillValidatorEventCode.StackerJammed:
                    return BillValidatorEventType.FatalError;
                case BillValidatorEventCode.BillJammedInTransportSafeMode:
                    return BillValidatorEventType.FatalError;
                case BillValidatorEventCode.OptoFraudDetected:
                    return BillValidatorEventType.FraudAttempt;
                case BillValidatorEventCode.StringFraudDetected:
                    return BillValidatorEventType.FraudAttempt;
                case BillValidatorEventCode.AntiStringMechanismFaulty:
                    // Only the mechanism fault is fatal here; detected string fraud maps to
                    // FraudAttempt.
                    return BillValidatorEventType.FatalError;
                case BillValidatorEventCode.BarcodeDetected:
                    return BillValidatorEventType.Status;
                default:
                    // Any code not listed, including a numeric value with no named member, maps to
                    // Unknown.
                    return BillValidatorEventType.Unknown;
            }
        }
    }
}
