using System;
using System.Text;

namespace Dralevio.Common.Tools
{
    /// <summary>
    /// Toolklasse. Wird vor allem für Formatierung bereit gestellt
    /// </summary>
    public class k_Tools
    {
        #region Bit, Byte, KByte, MByte, String function
        /// <summary>
        /// Formatiert den Wert als Computerstorage-Zahl
        /// </summary>
        /// <param name="al_Value">wird als einer der Werte 1 Byte, 1.02 KB, 1.43 GB dargestellt, je nach dem, wie groß die Zahl ist</param>
        /// <returns>Entweder 1 Byte, 1.02 KB, 1.43 GB</returns>
        public static string FormatMemSize(Int64 al_Value)
        {
            double divisor = 1.0;
            string unit = null;

            // larger
            long lAbsValue = Math.Abs(al_Value);
            if (lAbsValue > 1024 * 1024 * 1024)
            {
                divisor = 1024.0 * 1024.0 * 1024.0;
                unit = "GB";
            }
            else if (lAbsValue > 1024 * 1024)
            {
                divisor = 1024.0 * 1024.0;
                unit = "MB";
            }
            else if (lAbsValue > 1024)
            {
                divisor = 1024.0;
                unit = "KB";
            }
            else
            {
                return String.Format("{0:N0} Bytes", al_Value);
            }

            return String.Format("{0:N2} {1}", al_Value / divisor, unit);
        }
        #endregion


        #region date and time functions

        /// <summary>
        /// Rundet auf die nächste angegebene Anzahl von Minuten
        /// </summary>
        /// <param name="ak_Time">der zu rundende Wert</param>
        /// <param name="ai_Minutes">die runden Minuten-Zahl</param>
        /// <returns></returns>
        public static DateTime RoundToMinutes(DateTime ak_Time, int ai_Minutes)
        {
            DateTime l_Result = ak_Time;

            if (l_Result.Second >= 30)
                l_Result = l_Result.AddMinutes(1);
            l_Result = l_Result.AddSeconds(-l_Result.Second);

            int l_Minutes = l_Result.Minute % ai_Minutes;
            if (l_Minutes != 0)
            {
                if (l_Minutes * 2 < ai_Minutes)
                    l_Result = l_Result.AddMinutes(-l_Minutes);
                else
                    l_Result = l_Result.AddMinutes(ai_Minutes - l_Minutes);
            }

            return l_Result;
        }
        #endregion

        #region Telefonnummernformatierung
        /// <summary>
        /// Normalisiert eine Telefonnummer
        /// </summary>
        /// <param name="as_Input">die Telefonnummer</param>
        /// <param name="as_CountryCode">der Country Code, z.B. "+49"</param>
        /// <returns></returns>
        public static string NormalizePhoneNumber(string as_Input, string as_CountryCode)
        {
            StringBuilder sb = new StringBuilder(as_Input.Length);
            foreach (char c in as_Input)
            {
                if (char.IsDigit(c) || c == '+')
                    sb.Append(c);
            }

            string res = sb.ToString();

            if (res.StartsWith("+"))
                return res;

            if (res.StartsWith("00"))
                return "+" + res.Substring(2);

            return as_CountryCode + res.TrimStart(new char[] { '0' });

        }
        #endregion
    }
}
