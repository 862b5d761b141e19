/*
 * Describes a coin or note by value, country code and issue code. "..." and "." are placeholders
 * for a missing country or issue code. CoinId and NoteId join the three parts with zero-padded
 * values. GetBuffer packs the value and the country code into a 7-byte payload.
 */
namespace CCTalk
{
    public class MoneyInfoBase
    {
        public int Value { get; set; }
        /// <summary>
        /// Returns false for null and for the "..." placeholder.
        /// </summary>
        public bool HasCountryCode { get { return CountryCode != null && CountryCode != NoCodeString; } }

        public override string ToString()
        {
            return string.Format("Country: {0} Value: {1}", CountryCode, Value);
        }

        public string CountryCode { get; set; } = NoCodeString;

        /// <summary>
        /// if a country code is not included, it is set to this value by default
        /// </summary>
        private const string NoCodeString = "...";
    }

    public class MoneyInfo : MoneyInfoBase
    {
        /// <summary>
        /// Returns false for null and for the "." placeholder.
        /// </summary>
        public bool HasIssueCode { get { return IssueCode != null && IssueCode != "."; } }

        public override string ToString()
        {
            return string.Format("Country: {0} Value: {1} Issue: {2}", CountryCode, Value, IssueCode);
        }

        public string IssueCode { get; set; } = ".";
    }

    public class CoinInfo : MoneyInfo
    {
        public CoinInfo()
        {    
        }

        public CoinInfo(MoneyInfo moneyInfo)
        {
            IssueCode = moneyInfo.IssueCode;
            CountryCode = moneyInfo.CountryCode;
            Value = moneyInfo.Value;
        }

        public string CoinId
        {
            // CountryCode "EUR", value 5 and issue "A" give "EUR005A". A value above 999 prints
            // all of its digits.
            get { return string.Format("{0}{1:000}{2}", CountryCode, Value, IssueCode); }
        }
    }

    public class NoteInfo : MoneyInfo
    {
        public NoteInfo()
        {   
        }

        public NoteInfo(MoneyInfo moneyInfo)
        {
            IssueCode = moneyInfo.IssueCode;
            CountryCode = moneyInfo.CountryCode;
            Value = moneyInfo.Value;
        }

        public string NoteId
        {
            // This pads the value to four digits: value 20 with "EUR" and "A" gives "EUR0020A".
            get { return string.Format("{0}{1:0000}{2}", CountryCode, Value, IssueCode); }
        }
    }

    public static class MoneyInfoBaseEx
    {
        public static byte[] GetBuffer(this MoneyInfoBase money)
        {
            var payload = new byte[7];
            // BitConverter uses the machine's byte order, so byte 0 is the least significant byte
            // only on little-endian hardware.
            var intVal = System.BitConverter.GetBytes(money.Value);
            payload[0] = intVal[0]; // Coin Value LSB
            payload[1] = intVal[1]; // Coin Value
            payload[2] = intVal[2]; // Coin Value
            payload[3] = intVal[3];  // Coin Value MSB
            // The country code must give at least three ASCII bytes, or indexing throws
            // IndexOutOfRangeException. Characters after the third are not sent, and the default
            // "..." gives three dots.
            var codes = System.Text.Encoding.ASCII.GetBytes(money.CountryCode);
            payload[4] = codes[0];  // 'E';
            payload[5] = codes[1];  // 'U';
            payload[6] = codes[2];  // 'R';
            return payload;
        }
    }
}
