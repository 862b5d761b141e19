/*
 * A ConfigurationErrorsException subclass that the processors throw for invalid definitions and
 * invalid input.
 */
using System.Configuration;

namespace Dralevio.Configuration
{
    public class k_ConfigurationErrorsException : ConfigurationErrorsException
    {
        public k_ConfigurationErrorsException(string as_Message, System.Exception ak_Inner) : base(as_Message, ak_Inner)
        {}
        public k_ConfigurationErrorsException(string as_Message) : base(as_Message)
        {}
    }
}
