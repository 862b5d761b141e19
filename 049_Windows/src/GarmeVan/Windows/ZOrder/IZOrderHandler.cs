/*
 * Contract for a z-order manager: callers set, remove or flag per-window rules, report
 * handle-level order changes, and call Perform to apply the ordering; it is disposable and
 * produces logs.
 */
using System;
using GarmeVan.Common.Contracts.Logger;
using Vanara.PInvoke;

namespace GarmeVan.Windows.ZOrder
{
    public interface IZOrderHandler : IDisposable, ILogGenerator
    {
        bool BottomHwndWillStayAtBottom { get; set; }
        HWND BottomHwnd { get; set; }

        void UpdateZOrderRule(Window window, ZOrderRule rule);
        void RemoveZOrderRule(Window window);
        void NotifyZOrderRuleChanged(Window window);
        void NotifyPossibleWindowZOrderChanged(HWND hwnd);
        void Perform();
    }
}
