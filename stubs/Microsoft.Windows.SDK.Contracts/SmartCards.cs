// Stand-in for the WinRT smart-card API (Windows.Devices.SmartCards, Windows.Devices.Enumeration and the awaitable
// Windows.Foundation.IAsyncOperation<T>; Windows SDK contracts, not served). A smart-card reader is a device and is not
// rebuilt: the stand-in readers are those put in SmartCardReader.StandInReaders (none by default: no reader attached);
// a test inserts and removes cards with InsertCard/RemoveCard, which raise CardAdded/CardRemoved as a reader does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncOperation<TResult>
    {
        TaskAwaiter<TResult> GetAwaiter();
    }

    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> task;

        public AsyncOperation(Task<TResult> task) { this.task = task; }

        public TaskAwaiter<TResult> GetAwaiter() => task.GetAwaiter();

        public static IAsyncOperation<TResult> FromResult(TResult result) => new AsyncOperation<TResult>(Task.FromResult(result));
    }
}

namespace Windows.Devices.Enumeration
{
    using Windows.Foundation;

    public class DeviceInformation
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }

        /// <summary>The devices whose selector equals <paramref name="aqsFilter" />.</summary>
        public static IAsyncOperation<IReadOnlyList<DeviceInformation>> FindAllAsync(string aqsFilter)
        {
            IReadOnlyList<DeviceInformation> found = SmartCards.SmartCardReader.StandInReaders
                .Where(r => aqsFilter == SmartCards.SmartCardReader.GetDeviceSelector())
                .Select(r => new DeviceInformation { Id = r.DeviceId, Name = r.Name }).ToList();
            return AsyncOperation<IReadOnlyList<DeviceInformation>>.FromResult(found);
        }
    }
}

namespace Windows.Devices.SmartCards
{
    using Windows.Foundation;

    public enum SmartCardStatus
    {
        Disconnected,
        Ready,
        Shared,
        Exclusive,
        Unresponsive
    }

    public class SmartCard
    {
        internal SmartCardStatus status = SmartCardStatus.Ready;

        internal SmartCard(SmartCardReader reader) { Reader = reader; }

        public SmartCardReader Reader { get; }

        public IAsyncOperation<SmartCardStatus> GetStatusAsync() => AsyncOperation<SmartCardStatus>.FromResult(status);
    }

    public class CardAddedEventArgs
    {
        internal CardAddedEventArgs(SmartCard card) { SmartCard = card; }
        public SmartCard SmartCard { get; }
    }

    public class CardRemovedEventArgs
    {
        internal CardRemovedEventArgs(SmartCard card) { SmartCard = card; }
        public SmartCard SmartCard { get; }
    }

    public class SmartCardReader
    {
        /// <summary>The readers attached to this stand-in.</summary>
        public static readonly List<SmartCardReader> StandInReaders = new List<SmartCardReader>();

        private readonly List<SmartCard> cards = new List<SmartCard>();

        public SmartCardReader(string deviceId, string name)
        {
            DeviceId = deviceId;
            Name = name;
        }

        public string DeviceId { get; }
        public string Name { get; }

        public event TypedEventHandler<SmartCardReader, CardAddedEventArgs> CardAdded;
        public event TypedEventHandler<SmartCardReader, CardRemovedEventArgs> CardRemoved;

        public static string GetDeviceSelector() => "System.Devices.InterfaceClassGuid:=\"{DEEBE6AD-9E01-47E2-A3B2-A66AA2C036C9}\"";

        public static IAsyncOperation<SmartCardReader> FromIdAsync(string deviceId)
            => AsyncOperation<SmartCardReader>.FromResult(StandInReaders.FirstOrDefault(r => r.DeviceId == deviceId));

        public IAsyncOperation<IReadOnlyList<SmartCard>> FindAllCardsAsync()
        {
            lock (cards)
                return AsyncOperation<IReadOnlyList<SmartCard>>.FromResult(cards.ToList());
        }

        public SmartCard InsertCard()
        {
            var card = new SmartCard(this);
            lock (cards)
                cards.Add(card);
            CardAdded?.Invoke(this, new CardAddedEventArgs(card));
            return card;
        }

        public void RemoveCard(SmartCard card)
        {
            lock (cards)
                cards.Remove(card);
            card.status = SmartCardStatus.Disconnected;
            CardRemoved?.Invoke(this, new CardRemovedEventArgs(card));
        }
    }
}
