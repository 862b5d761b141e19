/*
 * Holds the XML-deserialized string-table ids for every pattern that the time formatter uses, one
 * field per pattern, in the same order as the id parameters of the formatter's table-based
 * constructor. The component reads these fields once, when it builds its formatter.
 */
using System;
using System.Xml.Serialization;

namespace Dralevio.Common.Text
{
    /// <summary>
    /// Deserialization only matches an input document whose root element is named Arguments and is
    /// in this exact namespace.
    /// </summary>
    [XmlRoot("Arguments", Namespace = "http://schemas.example/Pcf/LoaderConfig/2006")]
    public class k_TimeFormatterArguments
    {
        /// <summary>
        /// The fields are plain Int32, not nullable, so a missing element leaves 0 and an id is
        /// always passed on. The built-in default pattern is used only when the table is absent or
        /// has no string for that id.
        /// </summary>
        [XmlElement]
        public Int32 NegativeId;
        [XmlElement]
        public Int32 F1DaysId;
        [XmlElement]
        public Int32 F1HoursId;
        [XmlElement]
        public Int32 F1MinutesId;
        [XmlElement]
        public Int32 F1SecondsId;
        [XmlElement]
        public Int32 F1DaysShortId;
        [XmlElement]
        public Int32 F1HrsShortId;
        [XmlElement]
        public Int32 F1MinShortId;
        [XmlElement]
        public Int32 F1SecShortId;
        [XmlElement]
        public Int32 F2DHId;
        [XmlElement]
        public Int32 F2HMId;
        [XmlElement]
        public Int32 F2MId;
        [XmlElement]
        public Int32 F2SId;
        [XmlElement]
        public Int32 F2DaysHrsShortId;
        [XmlElement]
        public Int32 F2HrsMinShortId;
        [XmlElement]
        public Int32 F2MinShortId;
        [XmlElement]
        public Int32 F2SecShortId;
        [XmlElement]
        public Int32 F2DaysHoursId;
        [XmlElement]
        public Int32 F2HoursMinutesId;
        [XmlElement]
        public Int32 F2MinutesId;
        [XmlElement]
        public Int32 F2SecondsId;
        [XmlElement]
        public Int32 DhmDHMId;
        [XmlElement]
        public Int32 DhmHMId;
        [XmlElement]
        public Int32 DhmMId;
        [XmlElement]
        public Int32 DhmsDHMSId;
        [XmlElement]
        public Int32 DhmsHMSId;
        [XmlElement]
        public Int32 DhmsMSId;
        [XmlElement]
        public Int32 DhmsSId;
        [XmlElement]
        public Int32 DaysHoursMinId;
        [XmlElement]
        public Int32 HoursMinId;
        [XmlElement]
        public Int32 MinSecId;
        [XmlElement]
        public Int32 SecId;
    }
}
