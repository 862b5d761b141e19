using System;
using System.Drawing;
using System.Linq;
using JsonRPC;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Windows;
using Vanara.PInvoke;
using static Vanara.PInvoke.Shell32;

namespace GarmeVan.Modules.Windows.NotificationIcons
{
  /// <summary>One tray icon copied from the shell's NIM_ADD: its tooltip, picture and visibility, updated by NIM_MODIFY.</summary>
  internal class NotificationIcon : INotificationIcon
  {
    private const uint WM_LBUTTONDOWN = 0x0201, WM_LBUTTONUP = 0x0202, WM_LBUTTONDBLCLK = 0x0203, WM_RBUTTONDOWN = 0x0204, WM_RBUTTONUP = 0x0205;

    private readonly NotificationIconFilter[] _filters;
    private readonly IWindow _window;
    private INotifyIconData _data;
    private bool _isDisposed;

    public NotificationIcon(INotifyIconData data, NotificationIconFilter[] filters, IWindows windows)
    {
      _data = data;
      _filters = filters ?? new NotificationIconFilter[0];
      _window = windows.FindByHandle(data.Hwnd.ToInt64());
      Tooltip = data.Tip;
      IconDataUri = ToDataUri(data.Icon);
      IsVisible = CalculateVisibility();
    }

    public event InstanceDestroyedEventHandler Destroyed;
    public event NotificationIconChangedEventHandler<string> TooltipChanged;
    public event NotificationIconChangedEventHandler<bool> IsVisibleChanged;
    public event NotificationIconChangedEventHandler<string> IconDataUriChanged;

    public bool IsVisible { get; private set; }
    public string Tooltip { get; private set; }
    public string IconDataUri { get; private set; }
    public IWindow Window => _window;

    internal bool Equals(INotifyIconData data)
    {
      if (data == null || data.Hwnd != _data.Hwnd) return false;
      bool hasGuid = (data.Flags & NIF.NIF_GUID) == NIF.NIF_GUID;
      return hasGuid ? data.GuidItem == _data.GuidItem : data.ID == _data.ID;
    }

    internal void ApplyUpdate(INotifyIconData data)
    {
      _data = data;
      if ((data.Flags & NIF.NIF_TIP) == NIF.NIF_TIP && data.Tip != Tooltip)
      {
        Tooltip = data.Tip;
        TooltipChanged?.Invoke(this, Tooltip);
      }
      if ((data.Flags & NIF.NIF_ICON) == NIF.NIF_ICON)
      {
        IconDataUri = ToDataUri(data.Icon);
        IconDataUriChanged?.Invoke(this, IconDataUri);
      }
      bool visible = CalculateVisibility();
      if (visible != IsVisible)
      {
        IsVisible = visible;
        IsVisibleChanged?.Invoke(this, visible);
      }
    }

    public void PerformAction(NotificationIconAction action)
    {
      switch (action)
      {
        case NotificationIconAction.LeftClick: Post(WM_LBUTTONDOWN); Post(WM_LBUTTONUP); break;
        case NotificationIconAction.RightClick: Post(WM_RBUTTONDOWN); Post(WM_RBUTTONUP); break;
        case NotificationIconAction.DoubleClick: Post(WM_LBUTTONDBLCLK); Post(WM_LBUTTONUP); break;
      }
    }

    public void OnRegisteredToMessageHandler(IMessageHandler messageHandler)
    {
    }

    public void Dispose()
    {
      if (_isDisposed) return;
      _isDisposed = true;
      Destroyed?.Invoke(this);
    }

    private void Post(uint message)
    {
      User32.PostMessage((HWND)_data.Hwnd, _data.CallbackMessage, (IntPtr)_data.ID, (IntPtr)message);
    }

    // Hidden icons stay hidden; with filters, only icons matching one of them (tooltip and window) are shown.
    private bool CalculateVisibility()
    {
      if ((_data.State & _data.StateMask & NIS.NIS_HIDDEN) == NIS.NIS_HIDDEN) return false;
      if (_filters.Length == 0) return true;
      return _filters.Any(filter => filter.IsMatching(this, ChildWindowEnumerator.Instance));
    }

    private static string ToDataUri(IntPtr icon)
    {
      if (icon == IntPtr.Zero) return null;
      try
      {
        using (var source = Icon.FromHandle(icon))
        {
          DataUriSource dataUri = source.ToBitmap();
          return dataUri.ToDataUri();
        }
      }
      catch
      {
        return null;
      }
    }
  }
}
