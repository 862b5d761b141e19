using System.Diagnostics.CodeAnalysis;
using JsonRPC.Converters;
using Newtonsoft.Json;

namespace GarmeVan.Startup.Sensors
{
    /// <summary>
    /// The <see cref="DeviceInputInfo" /> struct.
    /// </summary>
    [SuppressMessage(
        "Microsoft.Usage",
        "CA2235:MarkAllNonSerializableFields",
        Justification = "Reviewed and decided to make it serializable.")]
    public struct DeviceInputInfo
    {
        #region Automatic Properties

        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        public uint DeviceId;

        /// <summary>
        /// Gets or sets the scan code.
        /// </summary>
        public long ScanCode;

        /// <summary>
        /// Gets or sets the key code.
        /// </summary>
        public long KeyCode;

        /// <summary>
        /// Gets or sets the character.
        /// </summary>
        public char Character;

        /// <summary>
        /// Gets or sets the event.
        /// </summary>
        [JsonConverter(typeof(NumberEnumConverter))]
        public DeviceInputInfoEvent Event;

        /// <summary>
        /// Gets or sets all used modifiers.
        /// </summary>
        public InputModifiers Modifiers;

        #endregion
    }

    /// <summary>
    /// The <see cref="DeviceInputInfoEvent" /> enum.
    /// </summary>
    public enum DeviceInputInfoEvent
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Key down.
        /// </summary>
        KeyDown,

        /// <summary>
        /// Key up.
        /// </summary>
        KeyUp
    }

    /// <summary>
    /// The <see cref="InputModifiers" /> struct.
    /// </summary>
    public struct InputModifiers
    {
        #region Automatic Properties

        /// <summary>
        /// Gets or sets a value indicating whether the ALT key is pressed.
        /// </summary>
        public bool Alt;

        /// <summary>
        /// Gets or sets a value indicating whether the CTRL key is pressed.
        /// </summary>
        public bool Ctrl;

        /// <summary>
        /// Gets or sets a value indicating whether the SHIFT key is pressed.
        /// </summary>
        public bool Shift;

        /// <summary>
        /// Gets or sets a value indicating whether the WIN key is pressed.
        /// </summary>
        public bool Win;

        #endregion
    }

    /// <summary>
    /// The <see cref="OnDeviceInputEventHandler" /> delegate.
    /// </summary>
    /// <param name="inputInfo">The input info.</param>
    public delegate void OnDeviceInputEventHandler(DeviceInputInfo inputInfo);
}
