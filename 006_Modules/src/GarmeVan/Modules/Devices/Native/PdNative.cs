/*
 * Scanner imprint setup structure and enumerations; IPdiScanner.EjectAsync takes
 * pd_eject_directions. Every member has an explicit number, so reordering or adding members never
 * shifts an existing value. Most enums reserve 0 for ENUM_LBOUND and end with ENUM_UBOUND one past
 * the last real member, so a real value v satisfies LBOUND < v < UBOUND. pd_color_drop has no
 * lower sentinel, and pd_image_types has no sentinels at all.
 */
namespace GarmeVan.Modules.Devices.Native
{
    /// <summary>
    /// Imprint layout: an integer offset, the print direction, the edge the horizontal offset
    /// counts from, and the text rotation. As a C# struct it uses sequential layout by default, so
    /// field order is memory order. A default value holds 0 in every enum field, which is each
    /// enum's ENUM_LBOUND sentinel rather than a real choice.
    /// </summary>
    public struct PD_IMPRINT_SETUP
    {
        public int iOffset;
        public pd_imprint_directions eDirection;
        public pd_imprinter_horizontal_offset_bases eBase;
        public pd_imprinter_text_orientations eTextOrientation;
    }

    /// <summary>
    /// Worked range check: LBOUND 0 &lt; v &lt; UBOUND 3 admits only 1 (ASCII) and 2 (BINARY); 0
    /// and 3 are sentinels, not buffer kinds.
    /// </summary>
    public enum pd_buffer_types
    {
        PD_BUFFER_ENUM_LBOUND = 0,
        PD_BUFFER_ASCII = 1,
        PD_BUFFER_BINARY = 2,
        PD_BUFFER_ENUM_UBOUND = 3
    }

    /// <summary>
    /// Real callback kinds run 1 through 9 with no gaps; 10 is the upper sentinel.
    /// </summary>
    public enum pd_callback_types
    {
        PD_CALLBACK_TYPE_ENUM_LBOUND = 0,
        PD_CALLBACK_TYPE_IMPRINTER_STRING = 1,
        PD_CALLBACK_TYPE_PAGE_EJECT = 2,
        PD_CALLBACK_TYPE_PAGE_END = 3,
        PD_CALLBACK_TYPE_SCANNING_ERROR = 4,
        PD_CALLBACK_TYPE_IMAGE_INFORMATION = 5,
        PD_CALLBACK_TYPE_REMOVED_IMAGE_FILENAME = 6,
        PD_CALLBACK_TYPE_CUSTOM_MESSAGE = 7,
        PD_CALLBACK_TYPE_PROCESSED_DATA = 8,
        PD_CALLBACK_TYPE_PRINT_DIB = 9,
        PD_CALLBACK_TYPE_ENUM_UBOUND = 10
    }

    public enum pd_choice_types
    {
        PD_CHOICE_TYPE_ENUM_LBOUND = 0,
        PD_CHOICE_TYPE_LIST = 1,
        PD_CHOICE_TYPE_RANGE = 2,
        PD_CHOICE_TYPE_UNRESTRICTED = 3,
        PD_CHOICE_TYPE_ENUM_UBOUND = 4
    }

    /// <summary>
    /// Values are positions in the list, not bit counts: PD_COLOR_DEPTH_24_BIT_COLOR is 5, and the
    /// real depths run 1 through 11.
    /// </summary>
    public enum pd_color_depths
    {
        PD_COLOR_DEPTH_ENUM_LBOUND = 0,
        PD_COLOR_DEPTH_BITONAL = 1,
        PD_COLOR_DEPTH_4_BIT_GRAYSCALE = 2,
        PD_COLOR_DEPTH_8_BIT_GRAYSCALE = 3,
        PD_COLOR_DEPTH_8_BIT_COLOR = 4,
        PD_COLOR_DEPTH_24_BIT_COLOR = 5,
        PD_COLOR_DEPTH_8_BIT_GRAYDUAL = 6,
        PD_COLOR_DEPTH_8_BIT_GRAYRED = 7,
        PD_COLOR_DEPTH_8_BIT_GRAYBLUE = 8,
        PD_COLOR_DEPTH_8_BIT_GRAYIR = 9,
        PD_COLOR_DEPTH_8_BIT_GRAYUV = 10,
        PD_COLOR_DEPTH_32_BIT_COLORGRAY = 11,
        PD_COLOR_DEPTH_ENUM_UBOUND = 12
    }

    /// <summary>
    /// This is the only enum here whose 0 is a real setting, DISABLED. A field left at its default
    /// therefore means color drop off, and the real values run 0 through 4, below UBOUND 5.
    /// </summary>
    public enum pd_color_drop
    {
        PD_COLOR_DROP_DISABLED = 0,
        PD_COLOR_DROP_RED = 1,
        PD_COLOR_DROP_GREEN = 2,
        PD_COLOR_DROP_BLUE = 3,
        PD_COLOR_DROP_IR = 4,
        PD_COLOR_DROP_ENUM_UBOUND = 5
    }

    public enum pd_data_types
    {
        PD_DATA_TYPE_ENUM_LBOUND = 0,
        PD_DATA_TYPE_LONG = 1,
        PD_DATA_TYPE_STRING = 2,
        PD_DATA_TYPE_BOOLEAN = 3,
        PD_DATA_TYPE_ENUMERATION = 4,
        PD_DATA_TYPE_ENUM_UBOUND = 5
    }

    /// <summary>
    /// Real function codes run 1 through 37 without gaps, so UBOUND 38 is one more than the number
    /// of real codes.
    /// </summary>
    public enum pd_diagnostic_function_types
    {
        PD_DIAG_FUNC_TYPE_ENUM_LBOUND = 0,
        PD_DIAG_FUNC_TYPE_CONNECT_IN_RAW_MODE = 1,
        PD_DIAG_FUNC_TYPE_SEND_RAW_MODE_MESSAGE = 2,
        PD_DIAG_FUNC_TYPE_ERASE_FIRMWARE = 3,
        PD_DIAG_FUNC_TYPE_UPLOAD_FIRMWARE_FROM_MEMORY = 4,
        PD_DIAG_FUNC_TYPE_UPLOAD_FIRMWARE_FROM_FILE = 5,
        PD_DIAG_FUNC_TYPE_GET_CALIBRATION_DATA = 6,
        PD_DIAG_FUNC_TYPE_SET_CALIBRATION_DATA = 7,
        PD_DIAG_FUNC_TYPE_CHANGE_DESCRAMBLING_STATE = 8,
        PD_DIAG_FUNC_TYPE_CHANGE_CALIBRATION_STATE = 9,
        PD_DIAG_FUNC_TYPE_DEALLOCATE_MEMORY_BUFFER = 10,
        PD_DIAG_FUNC_TYPE_DESCRAMBLE_IMAGES = 11,
        PD_DIAG_FUNC_TYPE_AUTOCROP_IMAGE = 12,
        PD_DIAG_FUNC_TYPE_GET_SCANNER_STATUS = 13,
        PD_DIAG_FUNC_TYPE_RESET_SCANNER = 14,
        PD_DIAG_FUNC_TYPE_RESET_CPLD = 15,
        PD_DIAG_FUNC_TYPE_CHANGE_LOGGING_STATE = 16,
        PD_DIAG_FUNC_TYPE_PERFORM_IMAGE_CALIBRATION = 17,
        PD_DIAG_FUNC_TYPE_PERFORM_SPEED_CALIBRATION = 18,
        PD_DIAG_FUNC_TYPE_DESKEW_IMAGE = 19,
        PD_DIAG_FUNC_TYPE_PERFORM_RAW_MODE_IMPRINTING = 20,
        PD_DIAG_FUNC_TYPE_GET_SERIAL_NUMBER = 21,
        PD_DIAG_FUNC_TYPE_SET_SERIAL_NUMBER = 22,
        PD_DIAG_FUNC_TYPE_SET_BRIGHTNESS_AS_DEFAULT = 23,
        PD_DIAG_FUNC_TYPE_EJECT_BACK = 24,
        PD_DIAG_FUNC_TYPE_EJECT_FRONT = 25,
        PD_DIAG_FUNC_TYPE_OVERRIDE_JAM = 26,
        PD_DIAG_FUNC_TYPE_UNLOCK_COVER = 27,
        PD_DIAG_FUNC_TYPE_GET_BARCODE_RESULT = 28,
        PD_DIAG_FUNC_TYPE_GET_ONE_LINE = 29,
        PD_DIAG_FUNC_TYPE_UPDATE_CALIBRATION_DATA = 30,
        PD_DIAG_FUNC_TYPE_PERFORM_DOUBLE_FEED_CALIBRATION = 31,
        PD_DIAG_FUNC_TYPE_TEST_CIS_LED = 32,
        PD_DIAG_FUNC_TYPE_TEST_MOTOR = 33,
        PD_DIAG_FUNC_TYPE_TEST_SENSORS = 34,
        PD_DIAG_FUNC_TYPE_LOAD_DOCUMENT = 35,
        PD_DIAG_FUNC_TYPE_SAVE_SCANNER_DEF = 36,
        PD_DIAG_FUNC_TYPE_SAVE_SCANNER_RESULTS = 37,
        PD_DIAG_FUNC_TYPE_ENUM_UBOUND = 38
    }

    /// <summary>
    /// Parameter type of IPdiScanner.EjectAsync. Real values run 1 through 9. Besides front and
    /// back, they cover wait, rescan, front-hold, forced front and back, and two print members.
    /// </summary>
    public enum pd_eject_directions
    {
        PD_EJECT_DIRECTION_ENUM_LBOUND = 0,
        PD_EJECT_DIRECTION_FRONT = 1,
        PD_EJECT_DIRECTION_BACK = 2,
        PD_EJECT_DIRECTION_WAIT = 3,
        PD_EJECT_DIRECTION_RESCAN = 4,
        PD_EJECT_DIRECTION_FRONT_HOLD = 5,
        PD_EJECT_DIRECTION_FORCE_FRONT = 6,
        PD_EJECT_DIRECTION_FORCE_BACK = 7,
        /// <summary>
        /// The print members leave DIRECTION out of their names but share the same numbering, below
        /// UBOUND 10.
        /// </summary>
        PD_EJECT_PRINT_CUT = 8,
        PD_EJECT_PRINT_CONTINUE = 9,
        PD_EJECT_DIRECTION_ENUM_UBOUND = 10
    }

    public enum pd_image_information_types
    {
        PD_IMAGE_INFORMATION_ENUM_LBOUND = 0,
        PD_IMAGE_INFORMATION_SKEW_ANGLE = 1,
        PD_IMAGE_INFORMATION_LOCATION = 2,
        PD_IMAGE_INFORMATION_ENUM_UBOUND = 3
    }

    /// <summary>
    /// No sentinels: values run one after another from 0x100 (256, DIB) to 0x105 (261, PNG), so 0,
    /// the value of a field left at its default, matches no member.
    /// </summary>
    public enum pd_image_types
    {
        PD_IMAGE_TYPE_DIB = 0x100,
        PD_IMAGE_TYPE_BMP = 0x101,
        PD_IMAGE_TYPE_TIFF_OLDJPEG = 0x102,
        PD_IMAGE_TYPE_TIFF = 0x103,
        PD_IMAGE_TYPE_JPEG = 0x104,
        PD_IMAGE_TYPE_PNG = 0x105
    }

    public enum pd_imprint_directions
    {
        PD_IMPRINT_DIRECTION_ENUM_LBOUND = 0,
        PD_IMPRINT_DIRECTION_FORWARD = 1,
        PD_IMPRINT_DIRECTION_BACKWARD = 2,
        PD_IMPRINT_DIRECTION_ENUM_UBOUND = 3
    }

    /// <summary>
    /// Its upper sentinel is spelled PD_IMPRINT_ENUM_UBOUND, without TYPE, yet it still sits one
    /// past DIB, at 3.
    /// </summary>
    public enum pd_imprint_types
    {
        PD_IMPRINT_TYPE_ENUM_LBOUND = 0,
        PD_IMPRINT_TYPE_TEXT = 1,
        PD_IMPRINT_TYPE_DIB = 2,
        PD_IMPRINT_ENUM_UBOUND = 3
    }

    public enum pd_imprinter_horizontal_offset_bases
    {
        PD_IMPRINTER_HORIZONTAL_OFFSET_BASE_ENUM_LBOUND = 0,
        PD_IMPRINTER_HORIZONTAL_OFFSET_BASE_LEADING_EDGE = 1,
        PD_IMPRINTER_HORIZONTAL_OFFSET_BASE_TRAILING_EDGE = 2,
        PD_IMPRINTER_HORIZONTAL_OFFSET_BASE_ENUM_UBOUND = 3
    }

    /// <summary>
    /// Members count from 1, so the number is not the angle: PD_IMPRINTER_TEXT_ORIENTATION_90 is 2
    /// and PD_IMPRINTER_TEXT_ORIENTATION_270 is 4.
    /// </summary>
    public enum pd_imprinter_text_orientations
    {
        PD_IMPRINTER_TEXT_ORIENTATION_ENUM_LBOUND = 0,
        PD_IMPRINTER_TEXT_ORIENTATION_0 = 1,
        PD_IMPRINTER_TEXT_ORIENTATION_90 = 2,
        PD_IMPRINTER_TEXT_ORIENTATION_180 = 3,
        PD_IMPRINTER_TEXT_ORIENTATION_270 = 4,
        PD_IMPRINTER_TEXT_ORIENTATION_ENUM_UBOUND = 5
    }

    public enum pd_micr_types
    {
        PD_MICR_TYPE_ENUM_LBOUND = 0,
        PD_MICR_TYPE_E13B = 1,
        PD_MICR_TYPE_CMC7 = 2,
        PD_MICR_TYPE_ENUM_UBOUND = 3
    }

    public enum pd_orientations
    {
        PD_ORIENTATION_ENUM_LBOUND = 0,
        PD_ORIENTATION_PORTRAIT = 1,
        PD_ORIENTATION_LANDSCAPE = 2,
        PD_ORIENTATION_ENUM_UBOUND = 3
    }

    /// <summary>
    /// Real sizes run 1 through 22; MAXIMUM_SIZE is a real member at 22, not a sentinel, and UBOUND
    /// is 23.
    /// </summary>
    public enum pd_page_sizes
    {
        PD_PAGE_SIZE_ENUM_LBOUND = 0,
        PD_PAGE_SIZE_A0 = 1,
        PD_PAGE_SIZE_A1 = 2,
        PD_PAGE_SIZE_A2 = 3,
        PD_PAGE_SIZE_A3 = 4,
        PD_PAGE_SIZE_A4 = 5,
        PD_PAGE_SIZE_A5 = 6,
        PD_PAGE_SIZE_A6 = 7,
        PD_PAGE_SIZE_B0 = 8,
        PD_PAGE_SIZE_B1 = 9,
        PD_PAGE_SIZE_B2 = 10,
        PD_PAGE_SIZE_B3 = 11,
        PD_PAGE_SIZE_B4 = 12,
        PD_PAGE_SIZE_B5 = 13,
        PD_PAGE_SIZE_B6 = 14,
        PD_PAGE_SIZE_LETTER = 15,
        PD_PAGE_SIZE_LEGAL = 16,
        PD_PAGE_SIZE_LEGAL_LONG = 17,
        PD_PAGE_SIZE_B = 18,
        PD_PAGE_SIZE_PERSONAL_CHECK = 19,
        PD_PAGE_SIZE_BUSINESS_CHECK = 20,
        PD_PAGE_SIZE_COUPON = 21,
        PD_PAGE_SIZE_MAXIMUM_SIZE = 22,
        PD_PAGE_SIZE_ENUM_UBOUND = 23
    }

    public enum pd_page_types
    {
        PD_PAGE_ENUM_LBOUND = 0,
        PD_PAGE_FRONT = 1,
        PD_PAGE_BACK = 2,
        PD_PAGE_ENUM_UBOUND = 3
    }
}
