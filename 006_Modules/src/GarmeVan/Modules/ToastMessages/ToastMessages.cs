/*
 * Creates toasts from the container and shows them in one shared window. Create subscribes
 * AddMessage to each toast's Shown event. The first shown toast therefore makes and opens a
 * ToastMessagesView on the application dispatcher. Later toasts are added to that same window.
 * When the window closes, the field is cleared so the next toast opens a new window. Dispose
 * closes any open window on its own dispatcher.
 */
using System;
using System.Windows;
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.ToastMessages;

namespace GarmeVan.Modules.ToastMessages;

public class ToastMessages : IToastMessages, IDisposable
{
  private readonly IContainer container;
  private ToastMessagesView mainWindow;
  private readonly object syncRoot = new object();

  public ToastMessages(IContainer container)
  {
    this.container = container;
  }

  public void Dispose()
  {
    ToastMessagesView window;
    // The window is read under the lock but closed outside it, because the Closed handler takes
    // the same lock on the UI thread.
    lock (this.syncRoot)
      window = this.mainWindow;
    if (window == null)
      return;
    window.Dispatcher.Invoke((Action) (() => window.ForceClose()));
  }

  public IToastMessage Create()
  {
    ToastMessage toastMessage = this.container.New<ToastMessage>();
    // Only Shown is hooked; nothing is added to the window until the toast's Show succeeds.
    toastMessage.AddShownHandler(new ToastMessageEventHandler(this.AddMessage));
    return toastMessage;
  }

  private void AddMessage(IToastMessage message)
  {
    this.CreateAndShowWindowIfMissing();
    this.mainWindow.AddToastMessage((ToastMessage) message);
  }

  private void CreateAndShowWindowIfMissing()
  {
    if (this.mainWindow != null)
      return;
    // Invoke is synchronous, so mainWindow is set before AddMessage continues; the null check is
    // repeated under the lock in the internal method.
    Application.Current.Dispatcher.Invoke(new Action(this.CreateAndShowWindowIfMissingInternal));
  }

  private void CreateAndShowWindowIfMissingInternal()
  {
    lock (this.syncRoot)
    {
      if (this.mainWindow != null)
        return;
      this.mainWindow = this.container.New<ToastMessagesView>();
      // Clearing the field lets the next shown toast create a fresh window.
      this.mainWindow.Closed += (_, __) =>
      {
        lock (this.syncRoot)
          this.mainWindow = null;
      };
      this.mainWindow.Show();
    }
  }
}
