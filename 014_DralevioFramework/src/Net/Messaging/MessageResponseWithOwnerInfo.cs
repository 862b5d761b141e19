/*
 * Provides a response type that carries an owner value of type TOwner, and a factory that builds
 * such responses from requests with the same owner type. The factory rejects null and any request
 * that is not a MessageRequestWithOwnerInfo of that TOwner, then copies id, hint, address, target
 * and owner into the new response along with the given status, content and exception. ToString
 * puts the owner in front when it differs from the type's default.
 */
using Microsoft;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dralevio.Framework.Net.Messaging
{
    public sealed class MessageResponseWithOwnerInfoFactory<TOwner> : IMessageResponseFactory<MessageRequest, MessageResponse>
    {
        public MessageResponse Create(MessageRequest request, MessageResponseStatus status, string content = null, Exception ex = null)
        {
            Requires.NotNull(request, nameof(request));
            // The cast below depends on this check; a mismatched TOwner fails here with the
            // expected type name instead of an InvalidCastException.
            Requires.Argument(request is MessageRequestWithOwnerInfo<TOwner>, nameof(request), $"Was expecting a {typeof(MessageRequestWithOwnerInfo<TOwner>).FullName}");

            return MessageResponseWithOwnerInfo<TOwner>.Create((MessageRequestWithOwnerInfo<TOwner>)request, status, content, ex);
        }
    }



    /// <summary>
    /// Represents the message response with extra owner information.
    /// </summary>
    /// <typeparam name="TOwner">The type of the owner information.</typeparam>
    public class MessageResponseWithOwnerInfo<TOwner> : MessageResponse
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private TOwner _ownerInfo;

        /// <summary>
        /// Copies a plain response, but only its first content body and its exception message carry
        /// over, because Exception is rebuilt from ExceptionMessage; the creation and received
        /// dates are not copied.
        /// </summary>
        public MessageResponseWithOwnerInfo(MessageResponse response, TOwner ownerInfo)
            : this(response.Id, response.Hint, response.Address, response.Target, response.Status, response.Content, response.Exception, ownerInfo)
        { }

        protected MessageResponseWithOwnerInfo(int messageId, string hintText, string address, string target, MessageResponseStatus status, string content = null, Exception ex = null, TOwner ownerInfo = default)
            : base(messageId, hintText, address, target, status, content, ex)
        {
            OwnerInfo = ownerInfo;
        }

        public TOwner OwnerInfo
        {
            get => _ownerInfo;
            set => _ownerInfo = value;
        }


        public static MessageResponseWithOwnerInfo<TOwner> Create(MessageRequestWithOwnerInfo<TOwner> request, MessageResponseStatus status, string content = null, Exception ex = null)
        {
            Requires.NotNull(request, nameof(request));

            return new MessageResponseWithOwnerInfo<TOwner>(request.Id, request.Hint, request.Address, request.Target, status, content, ex, request.OwnerInfo);
        }


        public override string ToString()
        {
            return (EqualityComparer<TOwner>.Default.Equals(OwnerInfo, default) ? string.Empty : $"{OwnerInfo}, ") + base.ToString();
        }
    }
}
