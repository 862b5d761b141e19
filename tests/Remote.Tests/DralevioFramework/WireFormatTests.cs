using System;
using System.Linq;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Serialization;
using Xunit;

namespace Remote.Tests.DralevioFramework
{
    // The binary wire format of the message bus.
    public class WireFormatTests
    {
        private static readonly MessageBinarySerializer<MessageRequest, MessageResponse> Serializer =
            new MessageBinarySerializer<MessageRequest, MessageResponse>(NewtonsoftJsonTextSerializer.CreateCamelCase(ignoreDefaultValues: false));

        [Fact]
        public void RequestRoundTripsWithHeaderTargetAddressAndContents()
        {
            var request = new MessageRequest(42, "hint", "queue-1", "jsonRpc", "{\"a\":1}");
            request.AddContent("second", "[2]");

            var bytes = Serializer.Serialize(request);

            Assert.Equal(1, bytes.Array[0]);
            Assert.Equal(bytes.Count, bytes.Array[1] | bytes.Array[2] << 8 | bytes.Array[3] << 16);
            Assert.True(Serializer.IsRequest(bytes));
            Serializer.GetTargetAndAddress(bytes, out var target, out var address);
            Assert.Equal(("jsonRpc", "queue-1"), (target, address));
            Assert.Equal(42, Serializer.GetId(bytes));

            var back = Assert.IsType<MessageRequest>(Serializer.Deserialize(bytes));
            Assert.Equal((42, "hint", "jsonRpc", "queue-1"), (back.Id, back.Hint, back.Target, back.Address));
            Assert.Equal(new[] { ("", "{\"a\":1}"), ("second", "[2]") }, back.Contents.Select(c => (c.Name, c.Body)));
        }

        [Fact]
        public void ResponseIsFlaggedAndKeepsItsStatus()
        {
            var response = new MessageResponse(7, null, null, "t", MessageResponseStatus.Busy, "x");
            var bytes = Serializer.Serialize(response);

            Assert.Equal(0x81, bytes.Array[0]);
            Assert.True(Serializer.IsResponse(bytes));
            var back = Assert.IsType<MessageResponse>(Serializer.Deserialize(bytes));
            Assert.Equal((MessageResponseStatus.Busy, (string)null), (back.Status, back.Address));
        }

        [Fact]
        public void GetIdReadsAllFourBytes()
        {
            var bytes = Serializer.Serialize(new MessageRequest(0x12345678, null, null, "t"));
            Assert.Equal(0x12345678, Serializer.GetId(bytes));
        }

        [Fact]
        public void NullContentIsWrittenAsJsonNull()
        {
            var request = new MessageRequest(1, null, null, "t");
            request.AddContent("empty", null);

            var bytes = Serializer.PushContent(Serializer.Serialize(request), "pushed", null);

            Assert.Equal(new[] { "null", "null" }, Serializer.Deserialize(bytes).Contents.Select(c => c.Body));
        }

        [Fact]
        public void PushPopContentAndSetAddressKeepTheMessage()
        {
            var bytes = Serializer.Serialize(new MessageRequest(5, null, "a", "target", "body"));

            bytes = Serializer.SetAddress(bytes, "a much longer address than before");
            bytes = Serializer.PushContent(bytes, "extra", "{}");
            bytes = Serializer.PopContent(bytes, out var name, out var content);

            Assert.Equal(("extra", "{}"), (name, content));
            var back = Serializer.Deserialize(bytes);
            Assert.Equal(("target", "a much longer address than before", 5), (back.Target, back.Address, back.Id));
            Assert.Equal("body", Assert.Single(back.Contents).Body);
        }

        [Fact]
        public void OwnerInfoTravelsAsTheLastContent()
        {
            var owner = new MessageWithOwnerInfoSerializer(NewtonsoftJsonTextSerializer.CreateCamelCase(), Serializer);
            var request = new MessageRequestWithOwnerInfo<MachineInfo>(8, null, "a", "t", "body", new MachineInfo { Id = 3, Name = "kiosk" });

            var back = Assert.IsType<MessageRequestWithOwnerInfo<MachineInfo>>(owner.Deserialize(owner.Serialize(request)));

            Assert.Equal(("kiosk", 3, "t", "body"), (back.OwnerInfo.Name, back.OwnerInfo.Id, back.Target, back.Content));
            Assert.Equal("kiosk", request.OwnerInfo.Name);
            Assert.Throws<ArgumentException>(() => owner.Serialize(new MessageRequest(1, null, null, "t")));
        }

        [Fact]
        public void TruncatedOrForeignBytesAreRejected()
        {
            var bytes = Serializer.Serialize(new MessageRequest(5, null, null, "target", "body"));
            Assert.Throws<ArgumentException>(() => Serializer.Deserialize(new ArraySegment<byte>(bytes.Array, 0, bytes.Count - 2)));
            bytes.Array[0] = 2;
            Assert.Throws<ArgumentException>(() => Serializer.Deserialize(bytes));
        }
    }
}
