/*
 * Converts messages to and from a binary frame, and patches such frames without touching the
 * payload. A frame holds a flag byte (top bit set for responses, low seven bits the protocol
 * version 1), a three-byte little-endian total length, a two-byte header length, the UTF-8 header
 * "target\naddress\0", a four-byte correlation id, a three-byte-prefixed payload from the injected
 * text serializer, and then content entries. Each entry is a prefixed name, a prefixed body and
 * three bytes holding the offset where the entry began, which lets PopContent walk back from the
 * end.
 */
using Microsoft;
using Newtonsoft.Json;
using Dralevio.Framework.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Dralevio.Framework.Net.Messaging
{
    /// <summary>
    /// Provides a methods to serialize and deserialize messages.
    /// </summary>
    /// <typeparam name="MessageRequest">The type of the message request.</typeparam>
    /// <typeparam name="MessageResponse">The type of the message response.</typeparam>
    public class MessageBinarySerializer<MessageRequest, MessageResponse> : IMessageBinarySerializer
        , IBinarySerializer<Message>
        where MessageRequest : Message
        where MessageResponse : Message
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBinarySerializer"/> class.
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        public MessageBinarySerializer(ITextSerializer serializer)
        {
            // The field is readonly and set only here, so rejecting null once covers every later
            // Serialize and Deserialize call.
            Microsoft.Requires.NotNull(serializer, nameof(serializer));

            this.serializer = serializer;
        }


        /// <summary>
        /// Sizes must be measured with the same encoding that writes the bytes; a character such as
        /// é counts as 2 bytes, not 1.
        /// </summary>
        private Encoding GetEncoding()
        {
            return Encoding.UTF8;
        }


        /// <summary>
        /// Provides Deserialization for supported types.
        /// </summary>
        /// <param name="messageBytes">The byte array containing the data to deserialize.</param>
        /// <returns>
        /// The deserialized message
        /// </returns>
        public Message Deserialize(ArraySegment<byte> messageBytes)
        {
            // Rejects frames under six bytes, or with a protocol version other than 1, before any
            // field is read.
            Requires(messageBytes);

            Message message;

            var begin = 0;

            // The total length comes from bytes 1 to 3; the segment may be longer than the frame,
            // for example after PopContent shrank it.
            int len = MessageLen(messageBytes);

            Microsoft.Requires.Argument(messageBytes.Count >= len, nameof(messageBytes), "The specified messageBytes argument array count does not match with the expected message size.");

            // Also returns the header's byte length, so parsing can skip straight to the
            // correlation id.
            GetTargetAndAddress(messageBytes, out string target, out string address, out int headerlen);

            // Skips the 6 fixed bytes and the header, landing on the correlation id.
            begin += 6 + headerlen;

            // Checks that the 4-byte id and the 3-byte payload size both fit inside the frame
            // before either is read.
            RequiresFits(begin, 4 + 3, len);

            // The id bytes are skipped here; Id is whatever the text serializer restores from the
            // payload.
            begin += 4; // correlation id int

            var payloadSize = GetMessagePayloadLen(messageBytes, begin);
            begin += 3;

            // Guards the payload read against a size that runs past the declared total length.
            RequiresFits(begin, payloadSize, len);

            string rawMessage = GetString(messageBytes, begin, payloadSize);

            begin += payloadSize;

            // The flag bit, not the payload, decides whether the text is read as the response type
            // or the request type.
            if (IsResponse(messageBytes))
                message = serializer.Deserialize<MessageResponse>(rawMessage);
            else
                message = serializer.Deserialize<MessageRequest>(rawMessage);

            // Every remaining byte up to the total length must form whole content entries; a
            // partial entry fails one of the RequiresFits checks below.
            while (begin < len)
            {
                RequiresFits(begin, 3, len);

                var nameSize = GetMessagePayloadLen(messageBytes, begin);

                begin += 3;

                RequiresFits(begin, nameSize, len);

                var name = GetString(messageBytes, begin, nameSize);

                begin += nameSize;

                RequiresFits(begin, 3, len);

                int contentSize = GetMessagePayloadLen(messageBytes, begin);

                begin += 3;

                RequiresFits(begin, contentSize, len);

                var content = GetString(messageBytes, begin, contentSize);

                begin += contentSize;

                RequiresFits(begin, 3, len);

                // This trailing value is the entry's start offset, written by Serialize or
                // PushContent; only PopContent needs it, so here it is read and discarded.
                int max = GetMessagePayloadLen(messageBytes, begin);

                begin += 3;

                message.AddContent(name, content);
            }


            // The loop exits only when begin is at or past len; equality proves that the last
            // entry ended exactly at the declared length.
            Microsoft.Requires.Argument(begin == len, nameof(messageBytes), "Size mismatch.");

            // Serialize cleared Target and Address before producing the payload, so they are taken
            // from the binary header instead.
            message.Address = address;
            message.Target = target;

            return message;
        }


        /// <summary>
        /// Serializes the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>A byte array compatible with the Binary format.</returns>
        public ArraySegment<byte> Serialize(Message message)
        {
            Microsoft.Requires.NotNull(message, nameof(message));

            int interval;

            var target = message.Target;
            var address = message.Address;

            // Target and Address travel only in the binary header; they are held aside here and
            // restored once the frame is built.
            message.Target = null;
            message.Address = null;

            // The trailing '\0' marks the end of the header text, and GetTargetAndAddress rejects
            // a header without it. Example: target "q1" with address "r2" gives "q1\nr2\0", 6
            // bytes.
            var headerText = GenerateHeader(target, address) + "\0";
            var headerByteCount = GetEncoding().GetByteCount(headerText);

            // Serialize allows at most 2047 header bytes including the terminator, although
            // SetupHeader accepts up to 65534.
            Assumes.True(headerByteCount <= (1 << 11) - 1, "Header too big.");


            // Decided from the runtime type; it becomes bit 7 of the first byte.
            bool isResponse = message is MessageResponse;

            var payload = serializer.Serialize(message);
            // A byte count, not the string length, because both the buffer size and the 3-byte
            // prefix are in bytes.
            var payloadByteCount = GetEncoding().GetByteCount(payload);

            // 6 for the header
            // 4 for correlation id
            var count = 6 + headerByteCount + 4;

            count += 3 + payloadByteCount;
            // Holds each body with null replaced, in Contents order, so the writing loop uses
            // exactly the strings that were measured here.
            var variableLength = new List<string>(message.Contents.Count());

            foreach (var d in message.Contents)
            {
                // A null body is sent as the four-character text "null", so it comes back as that
                // string rather than as null.
                var content = d.Body ?? "null";

                // Each entry costs 9 bytes of prefixes plus its name and body bytes; name "a" with
                // body "xy" costs 9 + 1 + 2 = 12.
                var len = 3 // content size
                    + GetEncoding().GetByteCount(d.Name)
                    + 3 // name size
                    + GetEncoding().GetByteCount(content)
                    + 3; // max size

                count += len;

                variableLength.Add(content);
            }

            // allocate
            var body = new ArraySegment<byte>(new byte[count]);


            // Writes the flag byte, total length and header length, then returns 6, the relative
            // index of the header text.
            var index = SetupHeader(body, isResponse, headerByteCount, count);

            // The segment was just created with offset 0, so the relative index doubles as an
            // array index here.
            GetEncoding().GetBytes(headerText, 0, headerText.Length, body.Array, index);

            index += headerByteCount;

            // Little-endian, matching the read in GetId.
            index += SetInt32(message.Id, body, index);

            // The payload gets only its leading size prefix; every AddContent call in this class
            // passes writeSize false.
            interval = AddContent(payload, payloadByteCount, body, index, false);
            index += interval;

            int i = 0;

            foreach (var content in message.Contents)
            {
                // Start offset of this entry, stored after it. Example: an entry starting at 50
                // with name "a" and body "xy" ends with the value 50 in bytes 59 to 61, and the
                // frame is 62 bytes long.
                var max = index;
                index += AddContent(content.Name, GetEncoding().GetByteCount(content.Name), body, index, false);

                // Uses the null-replaced body measured in the sizing pass; i advances in step with
                // the foreach.
                var val = variableLength[i++];
                index += AddContent(val, GetEncoding().GetByteCount(val), body, index, false);

                index += SetInt3(max, body, index);
            }

            // setup again
            message.Target = target;
            message.Address = address;

            return body;
        }

        /// <summary>
        /// Adds the content to the message.
        /// </summary>
        /// <param name="value">The value to write, can be <c>null</c>.</param>
        /// <param name="bytes">The bytes to write.</param>
        /// <param name="message">The message.</param>
        /// <param name="pos">The position.</param>
        /// <param name="writeSize">if <c>true</c> write the size of the content.</param>
        /// <returns></returns>

        private int AddContent(string value, int bytes, ArraySegment<byte> message, int pos, bool writeSize)
        {
            // The size prefix is always written, even for a null or empty value, which then adds
            // no bytes after it.
            int written = SetInt3(bytes, message, pos);

            // GetBytes returns the number of bytes it wrote, which has to equal the bytes argument
            // or the prefix disagrees with the data.
            written += string.IsNullOrEmpty(value) ? 0 : GetEncoding().GetBytes(value, 0, value.Length, message.Array, message.Offset + pos + written);

            if (writeSize)
                written += SetInt3(bytes, message, pos + written);

            // Returns prefix plus data, for example 3 + 2 = 5 for "xy", so callers can advance
            // their position by it.
            return written;
        }

        /// <summary>
        /// Determines whether the specified message bytes is request.
        /// </summary>
        /// <param name="messageBytes">The message bytes.</param>
        /// <returns>
        ///   <c>true</c> if the specified message bytes is a request message; <c>false</c> if response.
        /// </returns>
        public bool IsRequest(ArraySegment<byte> messageBytes)
        {
            Requires(messageBytes);

            // Bit 7 of the first byte is clear for requests: 0x01 is a request, 0x81 a response.
            return (messageBytes.Array[messageBytes.Offset] & 1 << 7) != 1 << 7;
        }

        /// <summary>
        /// Determines whether the specified message bytes is response.
        /// </summary>
        /// <param name="messageBytes">The message bytes.</param>
        /// <returns>
        ///   <c>true</c> if the specified message bytes is a response message; <c>false</c> if request.
        /// </returns>
        public bool IsResponse(ArraySegment<byte> messageBytes)
        {
            // The frame is still validated, through IsRequest.
            return !IsRequest(messageBytes);
        }


        /// <summary>
        /// Gets the target address for the specified message.
        /// </summary>
        /// <param name="messageBytes">The message bytes.</param>
        /// <param name="target">The target.</param>
        /// <param name="addresses">The address.</param>
        public void GetTargetAndAddress(ArraySegment<byte> messageBytes, out string target, out string addresses)
        {
            GetTargetAndAddress(messageBytes, out target, out addresses, out int length);
        }


        private void GetTargetAndAddress(ArraySegment<byte> messageBytes, out string target, out string address, out int headerByteLen)
        {
            Requires(messageBytes);


            // Bytes 4 and 5 give the header's byte length, which can exceed the text before '\0'
            // once SetAddress has written a shorter header in place.
            headerByteLen = GetHeaderLen(messageBytes);

            // Checked against the segment count, not the declared total length.
            RequiresFits(6, headerByteLen, messageBytes.Count);

            target = GetString(messageBytes, 6, headerByteLen);

            // The search runs on the decoded string, so endOfHeader is a character index and the
            // Substring calls below work in characters.
            int endOfHeader = target.IndexOf('\0');

            Microsoft.Requires.Argument(endOfHeader != -1, nameof(messageBytes), "Invalid message header.");

            // Only a '\n' before the terminator splits target from address; without one, the
            // address is null.
            int sep = target.IndexOf('\n', 0, endOfHeader);

            if (sep != -1)
            {
                // Example: "q1\nr2\0" gives endOfHeader 5 and sep 2, so address is Substring(3, 2)
                // = "r2" and target is "q1".
                address = target.Substring(sep + 1, (endOfHeader - 1) - sep);
                target = target.Substring(0, sep);
            }
            else
            {
                address = null;
                target = target.Substring(0, endOfHeader);
            }
        }

        /// <summary>
        /// Sets the target address of the specified message buffer.
        /// </summary>
        /// <param name="messageBytes">The message bytes.</param>
        /// <param name="address">The remote target address to setup.</param>
        /// <returns>Message array.</returns>
        public ArraySegment<byte> SetAddress(ArraySegment<byte> messageBytes, string address)
        {
            Requires(messageBytes);

            // Same message Length
            GetTargetAndAddress(messageBytes, out string target, out string addresses, out int headerLen);

            // Keeps the existing target and replaces only the address; a null address drops the
            // '\n' part.
            var header = GenerateHeader(target, address) + "\0";

            int headerByteCount = GetEncoding().GetByteCount(header);

            // A header that fits the old slot is written in place, with the header length and
            // total length fields left unchanged; old bytes after the new '\0' are ignored by the
            // parser.
            if (headerByteCount <= headerLen)
            {
                GetEncoding().GetBytes(header, 0, header.Length, messageBytes.Array, messageBytes.Offset + 6);
                // Returns the caller's segment, now modified.
                return messageBytes;
            }

            // Otherwise everything after the old header (id, payload, contents) is copied behind a
            // larger header into a new array.
            int messageLen = MessageLen(messageBytes);
            int payloadPos = 6 + headerLen;

            // Example: an old header of 10 bytes and a total of 40 give payloadPos 16 and 24
            // trailing bytes; a 14-byte header makes the new frame 6 + 14 + 24 = 44 bytes.
            int count = 6 + headerByteCount + (messageLen - payloadPos);

            var newMessage = new ArraySegment<byte>(new byte[count]);

            // Rewrites the flag, the new total length and the new header length, carrying over the
            // response bit.
            int pos = SetupHeader(newMessage, IsResponse(messageBytes), headerByteCount, count);

            GetEncoding().GetBytes(header, 0, header.Length, newMessage.Array, pos);

            pos += headerByteCount;

            Buffer.BlockCopy(messageBytes.Array, messageBytes.Offset + payloadPos, newMessage.Array, pos, messageLen - payloadPos);

            return newMessage;
        }

        /// <summary>
        /// Reads the correlation id without deserializing: 4 little-endian bytes right after the
        /// header, at 6 + header length.
        /// </summary>
        public int GetId(ArraySegment<byte> messageBytes)
        {
            Requires(messageBytes);

            int headerLen = GetHeaderLen(messageBytes);

            var pos = 6 + headerLen;

            return System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(messageBytes.Array, messageBytes.Offset + pos, 4));
        }

        #region Message Payload

        /// <summary>
        /// Pushes the specified content at the end of the message.
        /// </summary>
        /// <param name="messageBytes">The message.</param>
        /// <param name="name">The content name.</param>
        /// <param name="content">The content.</param>
        /// <returns>
        /// The modified or new message, if necessary.
        /// </returns>
        public ArraySegment<byte> PushContent(ArraySegment<byte> messageBytes, string name, string content)
        {
            Microsoft.Requires.NotNull(name, nameof(name));
            Requires(messageBytes);

            // Same rule as Serialize: a null body travels as "null".
            var dataToSerialize = content ?? "null";

            var dataSize = GetEncoding().GetByteCount(dataToSerialize);

            var nameSize = GetEncoding().GetByteCount(name);

            var messageLen = MessageLen(messageBytes);
            // Example: a total of 62 with name "b" and null content ("null", 4 bytes) gives 62 + 3
            // + 1 + 3 + 4 + 3 = 76.
            var newMessageLen = messageLen + 3 + nameSize + 3 + dataSize + 3;

            // A segment with spare room past the frame end, as after PopContent, is reused in
            // place; otherwise a new array is made and the existing frame copied to its start.
            bool isNewMessage = messageBytes.Count < newMessageLen;

            var newMessage = isNewMessage ? new ArraySegment<byte>(new byte[newMessageLen]) : messageBytes;

            if (isNewMessage)
                Buffer.BlockCopy(messageBytes.Array, messageBytes.Offset, newMessage.Array, 0, messageLen);

            // Writes the new total into bytes 1 to 3; a total of 16,777,215 or more is refused.
            SetInt3(newMessage, newMessageLen);

            var end = messageLen;

            // Reserve size for max
            var max = end;
            // The entry starts at the old end, and that offset becomes its trailing start value.
            end += AddContent(name, nameSize, newMessage, end, false);
            end += AddContent(dataToSerialize, dataSize, newMessage, end, false);
            SetInt3(max, newMessage, end);

            // Callers must use the returned segment, since it may be a new array.
            return newMessage;
        }

        /// <summary>
        /// Pops the content as string from the message if exists.
        /// </summary>
        /// <param name="messageBytes">The message bytes.</param>
        /// <param name="name">The name.</param>
        /// <param name="content">The content.</param>
        /// <returns>
        /// The original message without the content.
        /// </returns>
        public ArraySegment<byte> PopContent(ArraySegment<byte> messageBytes, out string name, out string content)
        {
            Requires(messageBytes);

            // Starts from the declared total length, so the entry found is the last one written.
            int begin = MessageLen(messageBytes);

            // The last 3 bytes of the frame hold the start offset of the last content entry.
            int max = GetMessagePayloadLen(messageBytes, begin - 3);

            // 13 is the smallest possible start (6 fixed bytes, 4 id bytes and a 3-byte payload
            // size); the upper bound leaves at least 10 bytes for the entry.
            if (max > begin - 9 - 1 || max < 13)
                throw new InvalidOperationException("Invalid message content inner structure.");

            int offset = max;

            int nameSize = GetMessagePayloadLen(messageBytes, offset);

            offset += 3;

            // Name and content sizes are checked against the frame end before any decoding.
            if (offset + nameSize > begin)
                throw new InvalidOperationException("Name invalid size.");

            name = GetEncoding().GetString(messageBytes.Array, messageBytes.Offset + offset, nameSize);

            offset += nameSize;


            int dataSize = GetMessagePayloadLen(messageBytes, offset);

            offset += 3;

            if (offset + dataSize > begin)
                throw new InvalidOperationException("Content invalid size.");

            content = GetEncoding().GetString(messageBytes.Array, messageBytes.Offset + offset, dataSize);


            // Shrinking the declared length to the entry's start drops it; the bytes stay in the
            // array and Count is unchanged, so a later PushContent can reuse the space in place.
            SetInt3(messageBytes, max); // Reset the message lengh to previous state.

            return messageBytes;
        }


        #endregion

        #region Message De\Serialization

        private static void Requires(ArraySegment<byte> messageBytes)
        {
            Microsoft.Requires.Argument(messageBytes.Count >= 6, nameof(messageBytes), "The message data is too small.");
            // The low seven bits must be 1, the only version SetupHeader writes; bit 7 is the
            // request/response flag.
            Microsoft.Requires.Argument((messageBytes.Array[messageBytes.Offset] & 0x7F) == 1, nameof(messageBytes), "Unknown protocol version.");
        }

        private static void RequiresFits(int position, int count, int length)
        {
            // Written as position <= length - count, so that with both values non-negative the
            // check cannot overflow.
            Microsoft.Requires.Argument(position >= 0 && count >= 0 && position <= length - count, "messageBytes", "Invalid message content inner structure.");
        }

        /// <summary>
        /// Builds "target" or "target\naddress"; callers append the '\0' terminator.
        /// </summary>
        private static string GenerateHeader(string target, string address)
        {
            string topic = target;

            if (address != null)
                topic += "\n" + address;

            return topic;
        }

        /// <summary>
        /// Total frame length, stored in bytes 1 to 3.
        /// </summary>
        private static int MessageLen(ArraySegment<byte> source)
        {
            int begin = 1;

            return GetMessagePayloadLen(source, begin);
        }

        private static int SetInt3(ArraySegment<byte> source, int value)
        {
            // 16777215 itself is refused, so the largest storable length is 16,777,214.
            Microsoft.Requires.Range(value < 16777215, nameof(value));

            return SetInt3(value, source, 1);
        }

        private static int SetupHeader(ArraySegment<byte> source, bool isResponse, int headerByteCount, int messageSize)
        {
            var bytes = source.Array;

            Microsoft.Requires.Range(messageSize < 16777215, nameof(messageSize));
            Microsoft.Requires.Range(headerByteCount < 65535, nameof(headerByteCount));

            var pos = source.Offset;
            // 0x01 for a request, 0x81 for a response.
            bytes[pos] = (byte)((isResponse ? 1 << 7 : 0) | 1); // usage of protocol v0.1
            // From here pos is an absolute array index (offset + 4), unlike the relative positions
            // used elsewhere.
            pos += 1 + SetInt3(messageSize, source, 1);
            // The header length is stored little-endian in bytes 4 and 5.
            bytes[pos] = (byte)headerByteCount;
            bytes[pos + 1] = (byte)((headerByteCount & 0xFF00) >> 8);

            // Always 6, the relative position just past the fixed bytes.
            return 6;
        }

        private static int GetHeaderLen(ArraySegment<byte> source)
        {
            return source.Array[source.Offset + 4] | source.Array[source.Offset + 5] << 8;
        }

        private static int GetMessagePayloadLen(ArraySegment<byte> messageBytes, int position)
        {
            // Reads a 3-byte little-endian value, the form used by every size prefix, the total
            // length and entry start offsets; bytes 0x3E 0x00 0x00 read as 62.
            return messageBytes.Array[messageBytes.Offset + position] | messageBytes.Array[messageBytes.Offset + position + 1] << 8 | messageBytes.Array[messageBytes.Offset + position + 2] << 16;
        }

        private static int SetInt3(int value, ArraySegment<byte> source, int pos)
        {
            // Only three bytes are written, so this range check is what keeps a larger value from
            // wrapping.
            Microsoft.Requires.Range(value < 16777215, nameof(value));

            source.Array[source.Offset + pos++] = (byte)value;
            source.Array[source.Offset + pos++] = (byte)(value >> 8);
            source.Array[source.Offset + pos] = (byte)(value >> 16);

            return 3;
        }

        private static int SetInt32(int value, ArraySegment<byte> source, int pos)
        {
            // Lowest byte first, the order BinaryPrimitives.ReadInt32LittleEndian expects in
            // GetId.
            source.Array[source.Offset + pos++] = (byte)value;
            source.Array[source.Offset + pos++] = (byte)(value >> 8);
            source.Array[source.Offset + pos++] = (byte)(value >> 16);
            source.Array[source.Offset + pos] = (byte)(value >> 24);

            return 4;
        }


        private string GetString(ArraySegment<byte> message, int offsetPosition, int length)
        {
            // The position is relative to the segment offset, like every other helper here.
            return GetEncoding().GetString(message.Array, message.Offset + offsetPosition, length);
        }

        #endregion

        /// <summary>
        /// Turns a whole message into text and back; on reading, the request or response type
        /// argument chooses the target type.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly ITextSerializer serializer;
    }
}
