/*
 * Wraps an inner binary message serializer so that requests and responses carrying owner
 * information travel with that owner as text. Serialize tries MachineInfo and then UserInfo.
 * SerializeWithOwner serializes the message with its owner cleared, then pushes a tag naming the
 * owner type together with the owner's text onto the bytes. Deserialize pops the tag and owner
 * text, deserializes the remaining bytes, and rebuilds the matching wrapper. Both sides rely on
 * the same tag strings, nameof(MachineInfo) and nameof(UserInfo).
 */
using System;
using System.Diagnostics;

using Microsoft;

using Dralevio.Framework.Serialization;

namespace Dralevio.Framework.Net.Messaging
{
	public class MessageWithOwnerInfoSerializer : IBinarySerializer<Message>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly MessageBinarySerializer<MessageRequest, MessageResponse> mInnerSerializer;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly ITextSerializer mTextSerializer;

		public MessageWithOwnerInfoSerializer(ITextSerializer textSerializer, MessageBinarySerializer<MessageRequest, MessageResponse> innerSerializer)
		{
			Requires.NotNull(innerSerializer, nameof(innerSerializer));
			Requires.NotNull(textSerializer, nameof(textSerializer));

			mTextSerializer = textSerializer;
			mInnerSerializer = innerSerializer;
		}

		public Message Deserialize(ArraySegment<byte> bytes)
		{
			// An empty segment is rejected here, before the inner serializer sees it.
			Requires.Argument(bytes.Count > 0, nameof(bytes), "bytes is empty");

			// PopContent hands back the bytes without the pushed content, and gives out the owner
			// tag and owner text separately.
			var result = mInnerSerializer.PopContent(bytes, out var id, out var ownerInfo);
			var actualMessage = mInnerSerializer.Deserialize(result);
			// The tag must match exactly under ordinal comparison, so "machineinfo" or a tag with
			// extra whitespace falls through to the unknown-owner exception.
			var isMachineInfo = string.CompareOrdinal(id, nameof(MachineInfo)) == 0;
			var isUserInfo = !isMachineInfo && string.CompareOrdinal(id, nameof(UserInfo)) == 0;

			if (!isMachineInfo && !isUserInfo)
			{
				throw new ArgumentException("Unknown owner type");
			}

			_ = mTextSerializer.Deserialize<MachineInfo>(ownerInfo);

			// A response is checked before a request; a message that is neither ends at the
			// unknown-message-type exception.
			if (actualMessage is MessageResponse response)
			{
				if (isMachineInfo)
				{
					return new MessageResponseWithOwnerInfo<MachineInfo>(response, mTextSerializer.Deserialize<MachineInfo>(ownerInfo));
				}
				else
				{
					return new MessageResponseWithOwnerInfo<UserInfo>(response, mTextSerializer.Deserialize<UserInfo>(ownerInfo));
				}
			}
			else if (actualMessage is MessageRequest request)
			{
				if (isMachineInfo)
				{
					return new MessageRequestWithOwnerInfo<MachineInfo>(request, mTextSerializer.Deserialize<MachineInfo>(ownerInfo));
				}
				else
				{
					return new MessageRequestWithOwnerInfo<UserInfo>(request, mTextSerializer.Deserialize<UserInfo>(ownerInfo));
				}
			}

			throw new ArgumentException("Unknown message type");
		}

		public ArraySegment<byte> Serialize(Message message)
		{
			Requires.NotNull(message, nameof(message));

			// Anything that is not a request or response wrapper with a MachineInfo or UserInfo
			// owner fails both attempts, and that includes a bare MessageRequest.
			if (SerializeWithOwner<MachineInfo>(message, nameof(MachineInfo), out var result))
			{
				return result;
			}

			if (SerializeWithOwner<UserInfo>(message, nameof(UserInfo), out result))
			{
				return result;
			}

			throw new ArgumentException("Unknown message type");
		}

		/// <summary>
		/// This returns false without touching the message when the message is not a wrapper whose
		/// owner is TOwner.
		/// </summary>
		private bool SerializeWithOwner<TOwner>(Message message, string ownerTag, out ArraySegment<byte> result)
		{
			Requires.NotNull(message, nameof(message));

			if (message is MessageRequestWithOwnerInfo<TOwner> messageRequest)
			{
				var ownerInfo = messageRequest.OwnerInfo;
				var ownerInfoText = mTextSerializer.Serialize(ownerInfo);

				// The owner is cleared so the inner serializer does not write it, then put back so
				// the caller's message keeps its owner.
				messageRequest.OwnerInfo = default;
				result = mInnerSerializer.Serialize(message);
				messageRequest.OwnerInfo = ownerInfo;
				// The owner is pushed after the body is serialized, and Deserialize pops it before
				// deserializing the body.
				result = mInnerSerializer.PushContent(result, ownerTag, ownerInfoText);
				return true;
			}
			else if (message is MessageResponseWithOwnerInfo<TOwner> messageResponse)
			{
				var ownerInfo = messageResponse.OwnerInfo;
				var ownerInfoText = mTextSerializer.Serialize(ownerInfo);

				messageResponse.OwnerInfo = default;
				result = mInnerSerializer.Serialize(message);
				messageResponse.OwnerInfo = ownerInfo;
				result = mInnerSerializer.PushContent(result, ownerTag, ownerInfoText);
				return true;
			}

			result = default;
			return false;
		}
	}
}
