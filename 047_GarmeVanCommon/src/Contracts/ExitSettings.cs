/*
 * Describes an exit request by its target, type, failure flag, autostart removal and reason. It
 * renders these as a one-line summary that names only the flags that are set and the reason only
 * when one is given.
 */
using System;
using System.IO;

namespace GarmeVan.Common.Contracts
{
    public class ExitSettings
    {
        // Reason of exit
        public string Reason;

        // Target of exit
        public ExitTarget Target;

        // Type of exit
        public ExitType Type;

        // Also remove Autostart key
        public bool RemoveAutoStart;

        // Mark exit as failed (i.e. unsuccessfully completed)
        public bool AsFailure;

        public override string ToString()
        {
            var stringWriter = new StringWriter();
            stringWriter.Write($"Exit type = {Type}, target = {Target}");
            // The two flags produce one combined suffix. For example, with both set the output
            // reads "Exit type = X, target = Y, failed and remove autostart".
            if (AsFailure || RemoveAutoStart)
            {
                if (AsFailure && RemoveAutoStart)
                {
                    stringWriter.Write(", failed and remove autostart");
                }
                else if (AsFailure)
                {
                    stringWriter.Write(", failed");
                }
                else if (RemoveAutoStart)
                {
                    stringWriter.Write(", remove autostart");
                }
            }
            // A null or empty Reason is left out entirely; otherwise it is appended in single
            // quotes.
            if (!string.IsNullOrEmpty(Reason))
            {
                stringWriter.Write(", reason = '" + Reason + "'");
            }

            return stringWriter.ToString();
        }
    }
}
