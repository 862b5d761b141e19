/*
 * Extends a Message binary serializer with operations that work directly on serialized bytes:
 * classifying a message as a request or a response, reading its target, address and id, and
 * returning segments with the address replaced or with named content pushed or popped.
 */
using System;
using Dralevio.Framework.Serialization;

namespace Dralevio.Framework.Net.Messaging {
  public interface IMessageBinarySerializer :IBinarySerializer<Message> {
    bool IsRequest(ArraySegment<byte> messageBytes);

    bool IsResponse(ArraySegment<byte> messageBytes);

    void GetTargetAndAddress(ArraySegment<byte> messageBytes, out string target, out string address);

    int GetId(ArraySegment<byte> messageBytes);

    /// <summary>
    /// Updates address.
    /// </summary>
    ArraySegment<byte> SetAddress(ArraySegment<byte> messageBytes, string address);

    ArraySegment<byte> PushContent(ArraySegment<byte> messageBytes, string name, string content);

    ArraySegment<byte> PopContent(ArraySegment<byte> messageBytes, out string name, out string content);
  }
}
