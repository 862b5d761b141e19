/*
 * Describes one screen capture: two width and height pairs, a creation time, the image format, a
 * quality level, and a ScreenshotData entry for each display index in Data.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    [JsonObject]
    internal class ScreenCaptureData
    {
        public ScreenCaptureData()
        {
        }

        [JsonProperty( PropertyName = "width" )]
        public int Width { get; set; }

        [JsonProperty( PropertyName = "height" )]
        public int Height { get; set; }

        [JsonProperty( PropertyName = "width2" )]
        public int Width2 { get; set; }

        [JsonProperty( PropertyName = "height2" )]
        public int Height2 { get; set; }

        /// <summary>
        /// Written and read as an ISO 8601 string by IsoDateTimeConverter, with the offset kept.
        /// </summary>
        [JsonProperty( PropertyName = "created" )]
        [JsonConverter( typeof( IsoDateTimeConverter ) )]
        public DateTimeOffset Created { get; set; }

        [JsonProperty( PropertyName = "format" )]
        public string Format { get; set; }

        [JsonProperty( PropertyName = "quality" )]
        public e_ScreenshotQuality Quality { get; set; }

        [JsonProperty( PropertyName = "data" )]
        public IEnumerable<ScreenshotData> Data { get; set; }
    }
}
