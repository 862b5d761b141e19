/*
 * Declares another device's command set as static readonly templates, split into commands and
 * responses. Queries use header D{Address}B with a literal parameter ending in a question mark.
 * Settings use X{Address}S with a parameter number, a colon and one in placeholder. The response
 * templates, wrapped by WithResponse, share header X{Address}B and differ only in their parameter
 * text. Templates that carry no value are typed Command<object>, and those with out fields are
 * typed by the value they yield.
 */
using GarmeVan.Plugin.Teltemex.DeviceCommandsSystem;

namespace GarmeVan.Plugin.Teltemex.Devices.Commands
{
    public static class XEye200Commands
    {
        #region Commands

        /// <summary>
        /// The three queries have no in placeholder, hence Command&lt;object&gt;; they differ only
        /// in their literal parameter text.
        /// </summary>
        public static readonly Command<object> RequestCurrentZone = new Command<object>().WithName(nameof(RequestCurrentZone)).WithHeader("D{Address}B").WithParameter("ZONE?");
        public static readonly Command<object> RequestCurrentDistance = new Command<object>().WithName(nameof(RequestCurrentDistance)).WithHeader("D{Address}B").WithParameter("DIST?");
        public static readonly Command<object> RequestRawSensorData = new Command<object>().WithName(nameof(RequestRawSensorData)).WithHeader("D{Address}B").WithParameter("RAW?");

        /// <summary>
        /// The number before the colon selects the setting; parameters 1 and 4 use the same numbers
        /// as in the other device classes, but here parameter 4 ends in 1:4 where XEye100 has 1:2.
        /// </summary>
        public static readonly Command<byte> SetStatusLedBehaviour = new Command<byte>().WithName(nameof(SetStatusLedBehaviour)).WithHeader("X{Address}S").WithParameter("1:{in:statusLedBehavior:D:1:4}");
        public static readonly Command<byte> SetOutputMode = new Command<byte>().WithName(nameof(SetOutputMode)).WithHeader("X{Address}S").WithParameter("4:{in:outputMode:D:1:4}");
        public static readonly Command<byte> SetRangeOfInterest = new Command<byte>().WithName(nameof(SetRangeOfInterest)).WithHeader("X{Address}S").WithParameter("6:{in:rangeInTenCentimeters:D:1:50}");
        public static readonly Command<byte> SetSampleAveraging = new Command<byte>().WithName(nameof(SetSampleAveraging)).WithHeader("X{Address}S").WithParameter("7:{in:samples:D:1:8}");
        public static readonly Command<byte> SetHysteresisThreshold = new Command<byte>().WithName(nameof(SetHysteresisThreshold)).WithHeader("X{Address}S").WithParameter("8:{in:hysteresisThresholdInMillimeters:D:1:50}");
        public static readonly Command<byte> SetSensorMeasurementDuration = new Command<byte>().WithName(nameof(SetSensorMeasurementDuration)).WithHeader("X{Address}S").WithParameter("9:{in:sensorMeasurementDuration:D:1:6}");
        public static readonly Command<byte> SetAirButtonZoneEnabled = new Command<byte>().WithName(nameof(SetAirButtonZoneEnabled)).WithHeader("X{Address}S").WithParameter("20:{in:airButtonZoneEnabledState:D:1:2}");
        public static readonly Command<byte> SetAirButtonZoneRange = new Command<byte>().WithName(nameof(SetAirButtonZoneRange)).WithHeader("X{Address}S").WithParameter("21:{in:rangeInCentimeter:D:1:250}");
        /// <summary>
        /// Parameter numbers interleave rather than follow declaration order: grid settings use 10,
        /// 11 and 13, while the centre anchors use 12 and 14. Match new settings by number, not by
        /// position in this list.
        /// </summary>
        public static readonly Command<byte> FovQuickAdjust = new Command<byte>().WithName(nameof(FovQuickAdjust)).WithHeader("X{Address}S").WithParameter("10:{in:gridSize:D:4:16}");
        public static readonly Command<byte> SetNumberOfActiveColumns = new Command<byte>().WithName(nameof(SetNumberOfActiveColumns)).WithHeader("X{Address}S").WithParameter("11:{in:columns:D:4:16}");
        public static readonly Command<byte> SetNumberOfActiveRows = new Command<byte>().WithName(nameof(SetNumberOfActiveRows)).WithHeader("X{Address}S").WithParameter("13:{in:rows:D:4:16}");
        /// <summary>
        /// The anchor templates end in 3:15 where the grid templates end in 4:16.
        /// </summary>
        public static readonly Command<byte> SetXLocationCentreAnchor = new Command<byte>().WithName(nameof(SetXLocationCentreAnchor)).WithHeader("X{Address}S").WithParameter("12:{in:location:D:3:15}");
        public static readonly Command<byte> SetYLocationCentreAnchor = new Command<byte>().WithName(nameof(SetYLocationCentreAnchor)).WithHeader("X{Address}S").WithParameter("14:{in:location:D:3:15}");
        public static readonly Command<byte> SetMinimumSignalNoiseRatio = new Command<byte>().WithName(nameof(SetMinimumSignalNoiseRatio)).WithHeader("X{Address}S").WithParameter("15:{in:minimumRatio:D:1:250}");
        public static readonly Command<byte> SetMinimumSignalLevelFor0CentimeterDistance = new Command<byte>().WithName(nameof(SetMinimumSignalLevelFor0CentimeterDistance)).WithHeader("X{Address}S").WithParameter("16:{in:signalLevel:D:1:250}");
        public static readonly Command<byte> SetMinimumSignalLevelAbove150CentimeterDistance = new Command<byte>().WithName(nameof(SetMinimumSignalLevelAbove150CentimeterDistance)).WithHeader("X{Address}S").WithParameter("17:{in:signalLevel:D:1:250}");
        public static readonly Command<byte> SetErrorStatusFiltering = new Command<byte>().WithName(nameof(SetErrorStatusFiltering)).WithHeader("X{Address}S").WithParameter("18:{in:errorStatusFilteringOption:D:1:5}");
        public static readonly Command<byte> SetErrorOutputFormat = new Command<byte>().WithName(nameof(SetErrorOutputFormat)).WithHeader("X{Address}S").WithParameter("19:{in:errorOutputFormat:D:1:6}");
        /// <summary>
        /// Numbering jumps from 21 to 25 here; no template in this class uses 22 to 24.
        /// </summary>
        public static readonly Command<byte> SetMaximumErrorDistanceForError8 = new Command<byte>().WithName(nameof(SetMaximumErrorDistanceForError8)).WithHeader("X{Address}S").WithParameter("25:{in:distanceInCentimeter:D:1:250}");
        public static readonly Command<byte> SetMaximumSignalLevelForError8 = new Command<byte>().WithName(nameof(SetMaximumSignalLevelForError8)).WithHeader("X{Address}S").WithParameter("26:{in:maxSignalLevel:D:1:250}");
        #endregion

        #region Responses

        /// <summary>
        /// Response-only templates put no header on the outer command; the expected message lives
        /// in the WithResponse template. Here the text after Dz= is the fixed AB, so nothing is
        /// extracted and the type is Command&lt;object&gt;.
        /// </summary>
        public static readonly Command<object> AirButtonDetected = new Command<object>().WithName(nameof(AirButtonDetected)).WithResponse(new Command<object>().WithHeader("X{Address}B").WithParameter("Dz=AB"));
        public static readonly Command<object> NoPersonInZone = new Command<object>().WithName(nameof(NoPersonInZone)).WithResponse(new Command<object>().WithHeader("X{Address}B").WithParameter("Dz=XX"));
        /// <summary>
        /// Shares the Dz= prefix with the two fixed zone responses above; only what follows it, AB,
        /// XX or a D2 out field, tells the three apart.
        /// </summary>
        public static readonly Command<byte> PersonInZoneDetected = new Command<byte>().WithName(nameof(PersonInZoneDetected)).WithResponse(new Command<byte>().WithHeader("X{Address}B").WithParameter("Dz={out:*:D2}"));
        /// <summary>
        /// Mirrors the zone pair under Dv=, with the fixed text XXX here and a D3 out field in the
        /// detected case below.
        /// </summary>
        public static readonly Command<object> NoPersonInRange = new Command<object>().WithName(nameof(NoPersonInRange)).WithResponse(new Command<object>().WithHeader("X{Address}B").WithParameter("Dv=XXX"));
        public static readonly Command<byte> PersonInRangeDetected = new Command<byte>().WithName(nameof(PersonInRangeDetected)).WithResponse(new Command<byte>().WithHeader("X{Address}B").WithParameter("Dv={out:*:D3}"));
        /// <summary>
        /// The only multi-field response: after the literal Dr= it appends four out fields in a
        /// fixed order, Centimeter, NoiseLevel, SignalLevel and ErrorStatus, with formats D3, D3,
        /// D3 and D1. The fields are named rather than marked *, unlike the single-value responses.
        /// </summary>
        public static readonly Command<XEye200RawSensorData> RawSensorData = new Command<XEye200RawSensorData>().WithName(nameof(RawSensorData)).WithResponse(new Command<XEye200RawSensorData>().WithHeader("X{Address}B").WithParameter("Dr=").WithParameter("{out:Centimeter:D3}").WithParameter("{out:NoiseLevel:D3}").WithParameter("{out:SignalLevel:D3}").WithParameter("{out:ErrorStatus:D1}"));
        #endregion
    }
}
