/*
 * Declares the text-message templates for a device reached through an "X{Address}" header, each a
 * static readonly Command<T> built with a fluent WithName, WithHeader and WithParameter chain.
 * Headers ending in "S" carry numbered settings with no declared reply, while headers ending in
 * "B" carry tag reports and tag requests. In a parameter pattern, {in:...} placeholders take
 * values from the caller, and {out:...} placeholders name the fields of the result type they fill.
 * Requests chain their expected replies with WithResponse, and each such chain ends with the
 * optional error template from MakeErrorResult, whose ErrorCapableResult base lets callers turn an
 * "ERROR=" reply into an exception.
 */
using System;
using GarmeVan.Plugin.Teltemex.DeviceCommandsSystem;
using static GarmeVan.Plugin.Teltemex.DeviceCommandsSystem.CommandExtensions;

namespace GarmeVan.Plugin.Teltemex.Devices.Commands
{
    /// <summary>
    /// Static readonly fields initialise in textual order, so each response template must stay
    /// above the requests that pass it to WithResponse; if it were moved below them, those requests
    /// would be handed null.
    /// </summary>
    public static class XRange2DeviceCommands
    {
        /// <summary>
        /// Detected and removed reports share one header and differ only by the TD= versus TR=
        /// prefix; the out name Uid matches the TriggerData.Uid field, and the same by-name match
        /// holds for Tag and Label1Text to Label3Text below.
        /// </summary>
        public static readonly Command<TriggerData> TagByUidDetectedResponse = new Command<TriggerData>()
            .WithName("TagByUidDetectedResponse")
            .WithHeader("X{Address}B")
            .WithParameter("TD=UID:{out:Uid:S}");

        public static readonly Command<TriggerData> TagByUidRemovedResponse = new Command<TriggerData>()
            .WithName("TagByUidRemovedResponse")
            .WithHeader("X{Address}B")
            .WithParameter("TR=UID:{out:Uid:S}");

        /// <summary>
        /// Tag is read with a D5 pattern into the ushort? field TriggerData.Tag, whose range ends
        /// at 65535, the same upper figure every tagNumber placeholder below carries.
        /// </summary>
        public static readonly Command<TriggerData> TagByTagNumberDetectedResponse = new Command<TriggerData>()
            .WithName("TagByTagNumberDetectedResponse")
            .WithHeader("X{Address}B")
            .WithParameter("TD=TNR:{out:Tag:D5}");

        public static readonly Command<TriggerData> TagByTagNumberRemovedResponse = new Command<TriggerData>()
            .WithName("TagByTagNumberRemovedResponse")
            .WithHeader("X{Address}B")
            .WithParameter("TR=TNR:{out:Tag:D5}");

        /// <summary>
        /// Unlike the per-label templates that follow, this one fills LabelData: the digit after LB
        /// goes into Label and the rest into Text, so a single template covers all three label
        /// numbers; RequestLabel and RequestLabelByTagNumber use it.
        /// </summary>
        public static readonly Command<LabelData> TagByTextLabelDetectedResponse = new Command<LabelData>()
            .WithName("TagByTextLabelDetectedResponse")
            .WithHeader("X{Address}B")
            .WithParameter("TD=LB{out:Label:D1}:{out:Text:S}");

        /// <summary>
        /// Each fixed-number variant writes into its own TriggerData field, Label1Text, Label2Text
        /// or Label3Text, so these templates never compete for the same field.
        /// </summary>
        public static readonly Command<TriggerData> TagByTextLabel1DetectedResponse = new Command<TriggerData>()
            .WithName("TagByTextLabel1DetectedResponse")
            .WithHeader("X{Address}B")
            .WithParameter("TD=LB1:{out:Label1Text:S}");

        public static readonly Command<TriggerData> TagByTextLabel2DetectedResponse = new Command<TriggerData>()
            .WithName("TagByTextLabel2DetectedResponse")
            .WithHeader("X{Address}B")
            .WithParameter("TD=LB2:{out:Label2Text:S}");

        public static readonly Command<TriggerData> TagByTextLabel3DetectedResponse = new Command<TriggerData>()
            .WithName("TagByTextLabel3DetectedResponse")
            .WithHeader("X{Address}B")
            .WithParameter("TD=LB3:{out:Label3Text:S}");

        public static readonly Command<TriggerData> TagByTextLabel1RemovedResponse = new Command<TriggerData>()
            .WithName("TagByTextLabel1RemovedResponse")
            .WithHeader("X{Address}B")
            .WithParameter("TR=LB1:{out:Label1Text:S}");

        public static readonly Command<TriggerData> TagByTextLabel2RemovedResponse = new Command<TriggerData>()
            .WithName("TagByTextLabel2RemovedResponse")
            .WithHeader("X{Address}B")
            .WithParameter("TR=LB2:{out:Label2Text:S}");

        public static readonly Command<TriggerData> TagByTextLabel3RemovedResponse = new Command<TriggerData>()
            .WithName("TagByTextLabel3RemovedResponse")
            .WithHeader("X{Address}B")
            .WithParameter("TR=LB3:{out:Label3Text:S}");

        /// <summary>
        /// Settings put the setting number before the colon and the caller's value after it, so
        /// setting 4 with level 3 becomes the parameter 4:3; none of them calls WithResponse, so no
        /// reply template is attached.
        /// </summary>
        public static readonly Command<byte> SetStatusLedBehaviour = new Command<byte>()
            .WithName("SetStatusLedBehaviour")
            .WithHeader("X{Address}S")
            .WithParameter("1:{in:statusLedBehavior:D1:1:4}");

        public static readonly Command<byte> SetAntennaGainLevel = new Command<byte>()
            .WithName("SetAntennaGainLevel")
            .WithHeader("X{Address}S")
            .WithParameter("4:{in:level:D1:1:5}");

        public static readonly Command<byte> SetInterferenceIndication = new Command<byte>()
            .WithName("SetInterferenceIndication")
            .WithHeader("X{Address}S")
            .WithParameter("5:{in:level:D1:1:3}");

        public static readonly Command<byte> SetPowerLevelForGhostPickups = new Command<byte>()
            .WithName("SetPowerLevelForGhostPickups")
            .WithHeader("X{Address}S")
            .WithParameter("6:{in:level:D:1:20}");

        /// <summary>
        /// Setting 18 is shared with DeactivateAutoReload, which sends the fixed value 100 instead
        /// of a caller value.
        /// </summary>
        public static readonly Command<byte> SetAutoReloadTagDataInterval = new Command<byte>()
            .WithName("SetAutoReloadTagDataInterval")
            .WithHeader("X{Address}S")
            .WithParameter("18:{in:level:D:1:20}");

        /// <summary>
        /// Typed Command&lt;byte&gt; like the other settings, yet its pattern has no in
        /// placeholder, so its parameter text is always 18:100.
        /// </summary>
        public static readonly Command<byte> DeactivateAutoReload = new Command<byte>()
            .WithName("DeactivateAutoReload")
            .WithHeader("X{Address}S")
            .WithParameter("18:100");

        public static readonly Command<byte> SetTriggerMode = new Command<byte>()
            .WithName("SetTriggerMode")
            .WithHeader("X{Address}S")
            .WithParameter("9:{in:triggerMode:D1:1:4}");

        /// <summary>
        /// This and the two settings after it are typed Command&lt;object&gt; rather than
        /// Command&lt;byte&gt;; they declare no reply either.
        /// </summary>
        public static readonly Command<object> SetTriggerOutputFormat = new Command<object>()
            .WithName("SetTriggerOutputFormat")
            .WithHeader("X{Address}S")
            .WithParameter("10:{in:outputType:D1:1:8}");

        /// <summary>
        /// Here the setting number is itself a caller value: index stands where the other settings
        /// write a fixed number, so index 12 with format 3 becomes 12:3.
        /// </summary>
        public static readonly Command<object> SetCustomTriggerOutputFormat = new Command<object>()
            .WithName("SetCustomTriggerOutputFormat")
            .WithHeader("X{Address}S")
            .WithParameter("{in:index:D2:11:16}:{in:format:D1:1:8}");

        public static readonly Command<object> SetSuccessErrorOutput = new Command<object>()
            .WithName("SetSuccessErrorOutput")
            .WithHeader("X{Address}S")
            .WithParameter("17:{in:level:D1:1:4}");

        /// <summary>
        /// Two candidate replies are registered: the matching detected-report template and the
        /// optional SuccessOrFail error template, both under the same X{Address}B header.
        /// </summary>
        public static readonly Command<TriggerData> RequestUid = new Command<TriggerData>()
            .WithName("RequestUid")
            .WithHeader("X{Address}B")
            .WithParameter("UID?")
            .WithResponse(TagByUidDetectedResponse)
            .WithResponse(MakeErrorResult<TriggerData>());

        /// <summary>
        /// The #{in:tagNumber:...} suffix is the only difference between each ByTagNumber variant
        /// and its plain form; tagNumber 42 turns this parameter into UID?#42.
        /// </summary>
        public static readonly Command<TriggerData> RequestUidByTagNumber = new Command<TriggerData>()
            .WithName("RequestUidByTagNumber")
            .WithHeader("X{Address}B")
            .WithParameter("UID?#{in:tagNumber:D:1:65535}")
            .WithResponse(TagByUidDetectedResponse)
            .WithResponse(MakeErrorResult<TriggerData>());

        public static readonly Command<TriggerData> RequestTagNumber = new Command<TriggerData>()
            .WithName("RequestTagNumber")
            .WithHeader("X{Address}B")
            .WithParameter("TNR?")
            .WithResponse(TagByTagNumberDetectedResponse)
            .WithResponse(MakeErrorResult<TriggerData>());

        /// <summary>
        /// The label number sits between LB and the question mark, so label 2 gives LB2?; the reply
        /// is matched against the LabelData template, not the per-label TriggerData ones.
        /// </summary>
        public static readonly Command<LabelData> RequestLabel = new Command<LabelData>()
            .WithName("RequestLabel")
            .WithHeader("X{Address}B")
            .WithParameter("LB{in:label:D1:1:3}?")
            .WithResponse(TagByTextLabelDetectedResponse)
            .WithResponse(MakeErrorResult<LabelData>());

        public static readonly Command<LabelData> RequestLabelByTagNumber = new Command<LabelData>()
            .WithName("RequestLabelByTagNumber")
            .WithHeader("X{Address}B")
            .WithParameter("LB{in:label:D1:1:3}?#{in:tagNumber:D:1:65535}")
            .WithResponse(TagByTextLabelDetectedResponse)
            .WithResponse(MakeErrorResult<LabelData>());

        /// <summary>
        /// Write, erase, format, lock, unlock and reload requests list only the error template as
        /// their reply, so they are typed ErrorCapableResult, whose Error field is all that
        /// template fills.
        /// </summary>
        public static readonly Command<ErrorCapableResult> WriteTagNumber = new Command<ErrorCapableResult>()
            .WithName("WriteTagNumber")
            .WithHeader("X{Address}B")
            .WithParameter("WR=TNR:{in:newTagNumber:D:1:65535}")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> WriteTagNumberByTagNumber = new Command<ErrorCapableResult>()
            .WithName("WriteTagNumberByTagNumber")
            .WithHeader("X{Address}B")
            .WithParameter("WR=TNR#{in:tagNumber:D:1:65535}:{in:newTagNumber:D:1:65535}")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        /// <summary>
        /// The text placeholder follows the colon, so label 1 with text ABC gives WR=LB1:ABC.
        /// </summary>
        public static readonly Command<ErrorCapableResult> WriteLabel = new Command<ErrorCapableResult>()
            .WithName("WriteLabel")
            .WithHeader("X{Address}B")
            .WithParameter("WR=LB{in:label:D1:1:3}:{in:text:S}")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> WriteLabelByTagNumber = new Command<ErrorCapableResult>()
            .WithName("WriteLabelByTagNumber")
            .WithHeader("X{Address}B")
            .WithParameter("WR=LB{in:label:D1:1:3}#{in:tagNumber:D:1:65535}:{in:text:S}")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> EraseAll = new Command<ErrorCapableResult>()
            .WithName("EraseAll")
            .WithHeader("X{Address}B")
            .WithParameter("ERASE=ALL")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> EraseAllByTagNumber = new Command<ErrorCapableResult>()
            .WithName("EraseAllByTagNumber")
            .WithHeader("X{Address}B")
            .WithParameter("ERASE=ALL#{in:tagNumber:D:1:65535}")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> EraseTagNumber = new Command<ErrorCapableResult>()
            .WithName("EraseTagNumber")
            .WithHeader("X{Address}B")
            .WithParameter("ERASE=TAGNR")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> EraseTagNumberByTagNumber = new Command<ErrorCapableResult>()
            .WithName("EraseTagNumberByTagNumber")
            .WithHeader("X{Address}B")
            .WithParameter("ERASE=TAGNR#{in:tagNumber:D:1:65535}")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> EraseLabels = new Command<ErrorCapableResult>()
            .WithName("EraseLabels")
            .WithHeader("X{Address}B")
            .WithParameter("ERASE=LABELS")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> EraseLabelsByTagNumber = new Command<ErrorCapableResult>()
            .WithName("EraseLabelsByTagNumber")
            .WithHeader("X{Address}B")
            .WithParameter("ERASE=LABELS#{in:tagNumber:D:1:65535}")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> Format = new Command<ErrorCapableResult>()
            .WithName("Format")
            .WithHeader("X{Address}B")
            .WithParameter("FORMAT")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> FormatByTagNumber = new Command<ErrorCapableResult>()
            .WithName("FormatByTagNumber")
            .WithHeader("X{Address}B")
            .WithParameter("FORMAT#{in:tagNumber:D:1:65535}")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        /// <summary>
        /// The only X{Address}B command with no WithResponse call and a Command&lt;object&gt; type,
        /// so not even the error template is attached; its password placeholder uses S8 where the
        /// others use plain S.
        /// </summary>
        public static readonly Command<object> SetPassword = new Command<object>()
            .WithName("SetPassword")
            .WithHeader("X{Address}B")
            .WithParameter("PASSWORD={in:password:S8}");

        public static readonly Command<ErrorCapableResult> Lock = new Command<ErrorCapableResult>()
            .WithName("Lock")
            .WithHeader("X{Address}B")
            .WithParameter("LOCK")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> LockByTagNumber = new Command<ErrorCapableResult>()
            .WithName("LockByTagNumber")
            .WithHeader("X{Address}B")
            .WithParameter("LOCK#{in:tagNumber:D:1:65535}")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> Unlock = new Command<ErrorCapableResult>()
            .WithName("Unlock")
            .WithHeader("X{Address}B")
            .WithParameter("UNLOCK")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> UnlockByTagNumber = new Command<ErrorCapableResult>()
            .WithName("UnlockByTagNumber")
            .WithHeader("X{Address}B")
            .WithParameter("UNLOCK#{in:tagNumber:D:1:65535}")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> ReloadData = new Command<ErrorCapableResult>()
            .WithName("ReloadData")
            .WithHeader("X{Address}B")
            .WithParameter("RELOAD=NDEF")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        public static readonly Command<ErrorCapableResult> ReloadDataByTagNumber = new Command<ErrorCapableResult>()
            .WithName("ReloadDataByTagNumber")
            .WithHeader("X{Address}B")
            .WithParameter("RELOAD=NDEF#{in:tagNumber:D:1:65535}")
            .WithResponse(MakeErrorResult<ErrorCapableResult>());

        /// <summary>
        /// Builds a new error template on each call, so every request gets its own instance; the
        /// TResult : ErrorCapableResult constraint guarantees the Error field named by the out
        /// placeholder exists on the result type.
        /// </summary>
        private static Command<TResult> MakeErrorResult<TResult>()
            where TResult : ErrorCapableResult
        {
            // Marked optional and grouped as SuccessOrFail; the whole parameter text after the
            // header is captured into Error, and only text starting with ERROR= is treated as a
            // failure by ThrowErrorWhenInErrorState.
            return new Command<TResult>()
                .WithName("SuccessOrFailResponse")
                .AsGroup("SuccessOrFail")
                .AsOptional()
                .WithHeader("X{Address}B")
                .WithParameter("{out:Error:S}");
        }

        /// <summary>
        /// Base of every result type in this class, holding the text captured by the error
        /// template.
        /// </summary>
        public class ErrorCapableResult : IErrorCapableResult
        {
            /// <summary>
            /// Filled by name from the {out:Error:S} placeholder of the error template.
            /// </summary>
            public string Error;

            /// <summary>
            /// Does nothing when Error is null, empty or lacks the ERROR= prefix; otherwise it
            /// throws InvalidOperationException with the marker removed, so Error = "ERROR=abc"
            /// throws with message "abc".
            /// </summary>
            public void ThrowErrorWhenInErrorState()
            {
                // The null-or-empty test comes first, so StartsWith is never called on a null
                // Error.
                if (string.IsNullOrEmpty(Error) == false && Error.StartsWith("ERROR="))
                {
                    // Replace removes every occurrence of ERROR=, not only the leading one, so
                    // "ERROR=x ERROR=y" yields the message "x y".
                    throw new InvalidOperationException(Error.Replace("ERROR=", string.Empty));
                }
            }
        }

        /// <summary>
        /// One result type serves the UID, tag-number and per-label reports; each of those
        /// templates names just one of these fields in its out placeholder.
        /// </summary>
        public class TriggerData : ErrorCapableResult
        {
            public string Uid;
            /// <summary>
            /// Nullable, so a TriggerData can carry no tag number at all; ushort spans the 1 to
            /// 65535 range written on the tagNumber placeholders.
            /// </summary>
            public ushort? Tag;
            public string Label1Text;
            public string Label2Text;
            public string Label3Text;
        }

        /// <summary>
        /// Filled by TagByTextLabelDetectedResponse, where Label receives the single digit after LB
        /// and Text the label text after the colon.
        /// </summary>
        public class LabelData : ErrorCapableResult
        {
            public byte Label;
            public string Text;
        }
    }
}
