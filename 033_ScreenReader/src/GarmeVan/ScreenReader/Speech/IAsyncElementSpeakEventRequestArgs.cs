/*
 * Describes a speech request about one element, exposed over RPC: the receiver reads Element and
 * SpeakMode, then settles the request with Resolve and speak commands, or with Reject.
 */
using JsonRPC;
using GarmeVan.ScreenReader.Events;
using GarmeVan.ScreenReader.Speech.SpeakCommands;
using GarmeVan.UIAutomation;
using System;
using System.Threading.Tasks;

namespace GarmeVan.ScreenReader.Speech
{
    [RPC]
    public interface IAsyncElementSpeakEventRequestArgs : IAsyncEventRequestArgs
    {
        [RPC(CacheType = CacheType.Object)]
        UIAutomationElement Element { get; }

        [RPC(CacheType = CacheType.Object)]
        SpeakMode SpeakMode { get; }

        [RPC]
        void Resolve(SpeakCommand[] commands);

        [RPC]
        void Reject();

        /// <summary>
        /// Unlike the other members, carries no RPC attribute, and takes a handler that returns the
        /// commands.
        /// </summary>
        Task Use(Func<IAsyncElementSpeakEventRequestArgs, Task<SpeakCommand[]>> caller);
    }
}
