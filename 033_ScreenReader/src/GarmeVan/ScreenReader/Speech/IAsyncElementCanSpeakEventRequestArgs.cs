/*
 * Declares can-speak request args carrying an element and a speak mode. They are answered by
 * Resolve with a bool, by Reject, by UseDefault, or by Use with a delegate that yields the bool
 * asynchronously.
 */
using JsonRPC;
using GarmeVan.ScreenReader.Events;
using GarmeVan.UIAutomation;
using System;
using System.Threading.Tasks;

namespace GarmeVan.ScreenReader.Speech
{
    [RPC()]
    public interface IAsyncElementCanSpeakEventRequestArgs : IAsyncEventRequestWithUseDefaultArgs
    {
        [RPC( UseCache = true )]
        UIAutomationElement Element { get; }

        [RPC( UseCache = true )]
        SpeakMode SpeakMode { get; }

        [RPC()]
        void Resolve( bool canSpeak );

        [RPC()]
        void Reject();

        Task Use(
            Func<IAsyncElementCanSpeakEventRequestArgs, Task<bool>> caller );

    }

}
