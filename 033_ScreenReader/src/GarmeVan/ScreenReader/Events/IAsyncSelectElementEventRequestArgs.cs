/*
 * Declares select-element request args carrying an element. They are answered by Resolve with an
 * optional element, by Reject, by UseDefault, or by Use with an element-producing delegate.
 */
using JsonRPC;
using GarmeVan.UIAutomation;
using System;
using System.Threading.Tasks;

namespace GarmeVan.ScreenReader.Events
{
    [RPC()]
    public interface IAsyncSelectElementEventRequestArgs : IAsyncEventRequestWithUseDefaultArgs
    {
        [RPC( UseCache = true )]
        UIAutomationElement Element { get; }

        [RPC()]
        void Resolve( UIAutomationElement? element = null );

        [RPC()]
        void Reject();

        Task Use(
            Func<IAsyncSelectElementEventRequestArgs, Task<UIAutomationElement?>> caller );
    }
}
