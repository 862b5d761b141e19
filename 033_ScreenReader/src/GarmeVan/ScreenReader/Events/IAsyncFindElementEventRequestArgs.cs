/*
 * Declares find-element request args that carry a start element, a direction and a search target.
 * They are answered by Resolve with an element, by UseDefault, or by Use with a delegate that
 * yields a possibly null element. Element is nullable, while StartElement is not.
 */
using JsonRPC;
using GarmeVan.UIAutomation;
using System;
using System.Threading.Tasks;

namespace GarmeVan.ScreenReader.Events
{
    [RPC()]
    public interface IAsyncFindElementEventRequestArgs : IAsyncEventRequestWithUseDefaultArgs
    {
        [RPC( UseCache = true )]
        UIAutomationElement StartElement { get; }

        [RPC( UseCache = true )]
        UIAutomationElement? Element { get; }

        [RPC( UseCache = true )]
        SearchDirection SearchDirection { get; }

        [RPC( UseCache = true )]
        string SearchTarget { get; }

        [RPC()]
        void Resolve( UIAutomationElement element );

        Task Use(
            Func<IAsyncFindElementEventRequestArgs, Task<UIAutomationElement?>> caller );
    }
}
