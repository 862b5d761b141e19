/*
 * Holds the image data for one display index: the original pixel size plus two byte arrays, Big
 * and Small. Json.NET writes both arrays as base64 strings.
 */
using Newtonsoft.Json;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    [JsonObject]
    internal class ScreenshotData
    {
        public ScreenshotData()
        {
        }

        [JsonProperty( PropertyName = "displayIdx" )]
        public int DisplayIdx { get; set; }

        [JsonProperty( PropertyName = "originalWidth" )]
        public int OriginalWidth { get; set; }

        [JsonProperty( PropertyName = "originalHeight" )]
        public int OriginalHeight { get; set; }

        [JsonProperty( PropertyName = "big" )]
        public byte[] Big { get; set; }

        [JsonProperty( PropertyName = "small" )]
        public byte[] Small { get; set; }
    }
}
