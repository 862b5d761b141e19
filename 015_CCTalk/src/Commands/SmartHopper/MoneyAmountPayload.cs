using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CCTalk.Commands.SmartHopper
{
    /// <summary>
    /// Builds a request body that pairs a money value with an amount and ends with a three-letter
    /// country code.
    /// </summary>
    public class MoneyAmountPayload : ICommandPayload
    {
        public MoneyInfoBase Money { get; }
        
        public short Amount { get; }

        public MoneyAmountPayload(MoneyInfoBase money, short amount)
        {
            Money = money;
            Amount = amount;
        }
        
        public byte[] AsBytes()
        {
            // Capacity 9 fits a four-byte value, the two bytes of Amount and three country-code
            // bytes.
            var result = new List<byte>(9);
            result.AddRange(BitConverter.GetBytes(Money.Value));
            result.AddRange(BitConverter.GetBytes(Amount));
            // Only the first three ASCII bytes are sent; a shorter code throws on indexing, and
            // characters outside ASCII become '?'.
            byte[] countryCode = Encoding.ASCII.GetBytes(Money.CountryCode);
            result.Add(countryCode[0]);
            result.Add(countryCode[1]);
            result.Add(countryCode[2]);
            return result.ToArray();
        }
    }
}
