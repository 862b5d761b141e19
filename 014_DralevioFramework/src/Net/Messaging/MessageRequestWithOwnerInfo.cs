/*
 * Extends a request with a caller-defined owner value of type TOwner. The copying constructor goes
 * through the private one, carrying over id, creation and received dates, hint, address, target
 * and only the first content's body, and then attaches the owner. ToString puts the owner in front
 * when it differs from the type's default.
 */
using Microsoft;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dralevio.Framework.Net.Messaging
{
    public class MessageRequestWithOwnerInfo<TOwner> : MessageRequest
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _ownerId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private TOwner _ownerInfo;

        public MessageRequestWithOwnerInfo(MessageRequest request, TOwner ownerInfo)
            : this(request.Id, request.CreationDate, request.ReceivedDate, request.Hint, request.Address, request.Target, request.Content, ownerInfo)
        { }


        public MessageRequestWithOwnerInfo(int messageId, string hintText, string address, string target, string content = null, TOwner ownerInfo = default)
            : base(messageId, hintText, address, target, content)
        {
            OwnerInfo = ownerInfo;
        }

        private MessageRequestWithOwnerInfo(int messageId, DateTimeOffset createdDate, DateTimeOffset receivedDate, string hintText, string address, string target, string content, TOwner ownerInfo) : base(messageId, hintText, address, target, content)
        {
            // The base constructor stamps the current UTC time, so the original creation date has
            // to be reassigned afterwards.
            CreationDate = createdDate;
            ReceivedDate = receivedDate;
            OwnerInfo = ownerInfo;
        }

        public TOwner OwnerInfo
        {
            get => _ownerInfo;
            set => _ownerInfo = value;
        }

        public override string ToString()
        {
            return (EqualityComparer<TOwner>.Default.Equals(OwnerInfo, default) ? string.Empty : $"{OwnerInfo}, ") + base.ToString();
        }
    }
}
