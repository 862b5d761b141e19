/*
 * Builds a human-readable record of one command exchange. The record is a description line, built
 * from the port, the source and destination addresses, the header name and its byte value, and the
 * checksum type. Typed entries follow, added as the exchange goes on. ToString renders the
 * description and then each entry on its own tab-indented line, optionally limited to some entry
 * types. Source is kept separately because observers use it as the key for suppressing repeated
 * identical output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CCTalk
{
    public class CommandObserverBlock
    {
        public readonly string Description;
        /// <summary>
        /// Callers set this flag after creation. Observers drop a repeating block only when its
        /// text matches the last block logged for the same Source.
        /// </summary>
        public bool IsRepeatingCommandBlock;
        public readonly string Source;
        private readonly List<CommandObserverEntry> entries = new List<CommandObserverEntry>();

        private CommandObserverBlock(string description, string source)
        {
            Description = description;
            Source = source;
        }

        public static CommandObserverBlock Create<THeader>(byte sourceAddress, THeader header, string portName, ICommandContext context)
        {
            // For example, port "COM3", source 1 and address 2 give "COM3 Source: 1 Destination:
            // 2".
            var source = string.Format("{0} Source: {1} Destination: {2}", portName, sourceAddress, context.Address);
            string checksumTypeText;
            switch (context.ChecksumType)
            {
                case ChecksumType.Unknown: 
                    checksumTypeText = "Unknown Checksum Type";
                    break;
                
                case ChecksumType.Crc16:
                case ChecksumType.Addition8:
                    checksumTypeText = context.ChecksumType.ToString();
                    break;
                
                default:
                    // Any other ChecksumType value throws instead of producing a description.
                    throw new ArgumentOutOfRangeException();
            }
            // (byte)(object) unboxes the header, so THeader must be byte or a byte-backed enum.
            // Any other type throws InvalidCastException.
            return new CommandObserverBlock(string.Format("{0} {1}({2}) {3}", source, header, (byte) (object) header, checksumTypeText), source);
        }

        public static CommandObserverBlock Create<THeader>(THeader header, string portName, ICommandContext context)
        {
            // The source address defaults to 1.
            return Create(1, header, portName, context);
        }

        public void AddEntry(CommandObserverEntryType type, string text = null)
        {
            entries.Add(new CommandObserverEntry(type, text));
        }

        public override string ToString()
        {
            // Passing a null filter renders every entry.
            return ToString((CommandObserverEntryType[]) null);
        }

        public string ToString(params CommandObserverEntryType[] allowedTypes)
        {
            var builder = new StringBuilder();
            builder.AppendLine(Description);
            // A null or empty filter keeps all entries; otherwise only entries whose Type is
            // listed are kept.
            foreach (var entry in entries.Where(entry => allowedTypes == null || allowedTypes.Length == 0 || allowedTypes.Contains(entry.Type)))
            {
                builder.AppendLine(string.Format("\t{0}", entry));
            }

            return builder.ToString();
        }

        /// <summary>
        /// A single entry in a command block
        /// </summary>
        private class CommandObserverEntry
        {
            /// <summary>
            /// type of entry: a named property, a command on the wire, an observation
            /// </summary>
            public readonly CommandObserverEntryType Type;

            private readonly string text;

            /// <summary>
            /// create a new block entry
            /// </summary>
            /// <param name="type">type of block entry</param>
            /// <param name="text">text value</param>
            public CommandObserverEntry(CommandObserverEntryType type, string text = null)
            {
                Type = type;
                this.text = text;
            }

            /// <summary>
            /// return a representation of this command observer block entry
            /// </summary>
            /// <returns>block entry</returns>
            public override string ToString()
            {
                // Without text, only the type name is shown. With text, the label is padded to 23
                // characters before the text: CommandSucceeded with "True" renders as
                // "CommandSucceeded: " padded to 23 characters, followed by "True".
                return (string.IsNullOrEmpty(text) ? string.Format("{0}", Type) : string.Format("{0}: ", Type).PadRight(23)) + text;
            }
        }
    }
}
