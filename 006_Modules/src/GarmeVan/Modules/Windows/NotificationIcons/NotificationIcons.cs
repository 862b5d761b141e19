/*
 * Tracks the notification-area icons that other programs register with Windows by intercepting the
 * copy-data messages they send to the shared UI window. The constructor lets those messages
 * through the window's message filter and broadcasts "TaskbarCreated" so that running programs add
 * their icons again. Each decoded add, modify or delete message creates, updates or removes a
 * NotificationIcon under a single lock. When an icon's window is destroyed the icon is dropped the
 * same way, and subscribers hear of additions and destructions through the Added and Destroyed
 * events.
 */
using DryIoc;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Vanara.PInvoke;
using static Vanara.PInvoke.Shell32;
using static Vanara.PInvoke.User32;

namespace GarmeVan.Modules.Windows.NotificationIcons
{
  public class NotificationIcons : INotificationIcons, IDisposable
  {
    private readonly object _lock = new object();
    private readonly IContainer _container;
    private readonly SharedWindowDispatcher _sharedWindowDispatcher;
    /// <summary>
    /// Filters from configuration, handed to every NotificationIcon the container builds.
    /// </summary>
    private readonly NotificationIconFilter[] _notificationIconFilters;
    /// <summary>
    /// Live icons; every read and write of this list happens under _lock.
    /// </summary>
    private readonly List<NotificationIcon> _notificationIcons = new List<NotificationIcon>();
    private NotificationIconEventHandler _added;
    private NotificationIconEventHandler _destroyed;

    public NotificationIcons(IContainer container, GarmeVanConfig config)
    {
      const uint wmForward = 0x044A;
      const uint wmNotify = 0x004A;

      _container = container;
      _notificationIconFilters = config.Ui.Taskbar.NotificationIcons.Filters;
      _sharedWindowDispatcher = KnownSharedDispatchers.UI();
      _sharedWindowDispatcher.PreMessage += OnPreMessage;

      // Allowing both messages through the filter lets processes at a lower integrity level reach
      // this window; the return values are discarded.
      var changeFilterEx = new CHANGEFILTERSTRUCT { cbSize = (uint)Marshal.SizeOf<CHANGEFILTERSTRUCT>() };
      _ = ChangeWindowMessageFilterEx(_sharedWindowDispatcher.WindowHandle, wmForward, MessageFilterExAction.MSGFLT_ALLOW, ref changeFilterEx);
      _ = ChangeWindowMessageFilterEx(_sharedWindowDispatcher.WindowHandle, wmNotify, MessageFilterExAction.MSGFLT_ALLOW, ref changeFilterEx);

      // Programs that see this broadcast re-register their icons, so icons created before startup
      // also arrive as add messages.
      uint wmTaskbarCreatedMessageId = RegisterWindowMessage("TaskbarCreated"); // https://web.archive.org/web/20111207225040/http://msdn.microsoft.com/en-us/library/windows/desktop/ms632597%28v=vs.85%29.aspx
      _ = PostMessage(HWND.HWND_BROADCAST, wmTaskbarCreatedMessageId, default, default);      
    }

    public event NotificationIconEventHandler Added
    {
      add => _added += value;
      remove => _added -= value;
    }

    public event NotificationIconEventHandler Destroyed
    {
      add => _destroyed += value;
      remove => _destroyed -= value;
    }

    public INotificationIcon[] All
    {
      get
      {
        lock (_lock)
        {
          return _notificationIcons.ToArray<INotificationIcon>();
        }
      }
    }

    /// <summary>
    /// Only detaches from and disposes the dispatcher; the tracked icons are left as they are.
    /// </summary>
    public void Dispose()
    {
      _sharedWindowDispatcher.PreMessage -= OnPreMessage;
      ((IDisposable)_sharedWindowDispatcher).Dispose();
    }

    /// <summary>
    /// Returns true only when a WM_COPYDATA payload decodes into icon data; undecodable payloads
    /// and every other message return false.
    /// </summary>
    private bool OnPreMessage(ref Message message)
    {
      // https://web.archive.org/web/20111207225040/http://msdn.microsoft.com/en-us/library/windows/desktop/ms632597%28v=vs.85%29.aspx
      const int WM_COPYDATA = 0x004A;
      switch (message.Msg)
      {
        case WM_COPYDATA:

          var copyData = Marshal.PtrToStructure<CopyDataStruct>(message.LParam);
          var notificationData = NotifyIconExtensions.ConstructNotifyIconData(in copyData);
          if (notificationData == null)
          {
            return false;
          }

          var notifyIconData = notificationData.NotifyIconData;
          OnNotificationCopyDataReceived(in notifyIconData, notificationData.Message);
          return true;
      }

      return false;      
    }

    /// <summary>
    /// Any exception from handling a message is swallowed, so one bad message cannot break the
    /// message loop; NIM values other than add, modify and delete are ignored.
    /// </summary>
    private void OnNotificationCopyDataReceived(in INotifyIconData notificationData, NIM message)
    {
      try
      {
        lock (_lock)
        {
          switch (message)
          {
            case NIM.NIM_ADD:
              CreateNotificationIconInstance(notificationData);
              break;

            case NIM.NIM_MODIFY:
              ModifyNotificationIconAttribute(notificationData);
              break;

            case NIM.NIM_DELETE:
              DestroyNotificationIconInstance(notificationData);
              break;
          }
        }
      }
      catch
      {
        // ignore errors...
      }
    }

    private void CreateNotificationIconInstance(INotifyIconData notificationData)
    {
      // A repeated add for an icon that is already tracked is ignored, so each icon has at most
      // one instance.
      var notificationIcon = _notificationIcons.FirstOrDefault(current => current.Equals(notificationData));
      if (notificationIcon != null)
      {
        return;
      }

      // The container builds the icon and is given the incoming data and the configured filters as
      // constructor arguments.
      notificationIcon = _container.New<NotificationIcon>(Made.Of(parameters: Parameters.Of.Type<INotifyIconData>(_ => notificationData).Type<NotificationIconFilter[]>(_ => _notificationIconFilters)));

      var window = notificationIcon.Window;
      // An icon without a window is disposed at once and never tracked or announced.
      if (window == null)
      {
        notificationIcon.Dispose();
        return;
      }

      window.Destroyed += _OnDestroyed;
      notificationIcon.Destroyed += _NotificationIconOnDestroyed;

      _notificationIcons.Add(notificationIcon);

      // Added is raised while _lock is still held, so handlers that read All from another thread
      // wait until they return.
      _added?.Invoke(notificationIcon);
    }

    /// <summary>
    /// Runs when a tracked icon's window is destroyed; the window is matched by reference, and no
    /// match leads to a no-op in the overload below.
    /// </summary>
    private void _OnDestroyed(object instance)
    {
      lock (_lock)
      {
        var notificationIcon = _notificationIcons.FirstOrDefault(current => current.Window == instance);

        DestroyNotificationIconInstance(notificationIcon);
      }
    }

    private void _NotificationIconOnDestroyed(object instance)
    {
      _destroyed?.Invoke((INotificationIcon)instance);
    }

    /// <summary>
    /// A modify for an icon that is not tracked is dropped; it does not create one.
    /// </summary>
    private void ModifyNotificationIconAttribute(INotifyIconData notificationData)
    {
      var notificationIcon = _notificationIcons.FirstOrDefault(current => current.Equals(notificationData));
      if (notificationIcon == null)
      {
        return;
      }

      notificationIcon.ApplyUpdate(notificationData);
    }

    private void DestroyNotificationIconInstance(INotifyIconData notificationData)
    {
      var notificationIcon = _notificationIcons.FirstOrDefault(current => current.Equals(notificationData));
      DestroyNotificationIconInstance(notificationIcon);
    }

    private void DestroyNotificationIconInstance(NotificationIcon notificationIcon)
    {
      if (notificationIcon == null)
      {
        return;
      }

      var window = notificationIcon.Window;
      if (window != null)
      {
        // Unhooking first keeps a later destruction of this window from calling _OnDestroyed for
        // an icon that is already removed.
        window.Destroyed -= _OnDestroyed;
      }

      _notificationIcons.Remove(notificationIcon);
      notificationIcon.Dispose();
    }
  }
}
