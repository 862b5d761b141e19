/*
 * Represents one toast notification and its lifecycle. Show checks that some text is set and
 * raises Shown, which is the point where a listener adds the toast to the screen. Unless the
 * duration is zero, Show then starts a timer that later calls Close(true). Close either starts a
 * fade-out, which ForceRemove ends one second later, or calls ForceRemove at once. ForceRemove
 * raises Closed and disposes the instance. The wasShown and isRemoved flags, checked under
 * syncRoot in Show and Close, make each stage one-shot.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using JsonRPC;
using GarmeVan.Common.Colors;
using GarmeVan.Modules.Contracts.ToastMessages;
using GarmeVan.Modules.Contracts.UI;
using GarmeVan.WPF.ViewModels;

namespace GarmeVan.Modules.ToastMessages;

public class ToastMessage : RPCLifeTimeAwareInstance, INotifyPropertyChanged, IToastMessage
{
  private readonly object syncRoot = new object();
  private ICommand clickCommand;
  private bool clickCommandExecuted;
  private bool isFadingOut;
  private bool wasShown;
  private bool isRemoved;
  private bool autoWidth;
  private int priority;
  private string title;
  private string description;
  private string subText;
  private float displayDurationInSeconds = 2f;
  private string backgroundColor;
  private string foregroundColor;

  public ToastMessage(ITheme theme)
  {
    // The colours come from the theme at construction, so a caller's later assignment replaces
    // them.
    BackgroundColor = theme.GetColor("PopOverBackgroundColor");
    ForegroundColor = theme.GetColor("PopOverForegroundColor");
  }

  private event ToastMessageEventHandler Shown;

  private event ToastMessageEventHandler Closed;

  public SolidColorBrush Background
  {
    get
    {
      // The brush is rebuilt from the colour string on every read, and the TryParse result is not
      // checked; setting BackgroundColor raises no PropertyChanged, so a bound view only sees the
      // string present when it reads.
      HslColor.TryParse(BackgroundColor, out var result);
      return new SolidColorBrush((Color) (ColorBase) result);
    }
  }

  public SolidColorBrush Foreground
  {
    get
    {
      HslColor.TryParse(ForegroundColor, out var result);
      return new SolidColorBrush((Color) (ColorBase) result);
    }
  }

  /// <summary>
  /// Null or empty text collapses its row; these values are computed on read, and the text setters
  /// raise no change notification for them.
  /// </summary>
  public Visibility TitleVisibility => !string.IsNullOrEmpty(Title) ? Visibility.Visible : Visibility.Collapsed;

  public Visibility DescriptionVisibility => !string.IsNullOrEmpty(Description) ? Visibility.Visible : Visibility.Collapsed;

  public Visibility SubTextVisibility => !string.IsNullOrEmpty(SubText) ? Visibility.Visible : Visibility.Collapsed;

  /// <summary>
  /// AutoWidth true aligns the toast to the right instead of stretching it across the host.
  /// </summary>
  public HorizontalAlignment HorizontalAlignment => AutoWidth ? HorizontalAlignment.Right : HorizontalAlignment.Stretch;

  public static bool IsInDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());

  /// <summary>
  /// The command is created on first access and the same instance is returned afterwards.
  /// </summary>
  public ICommand ClickCommand => this.clickCommand ?? (this.clickCommand = (ICommand) new SimpleCommand(new Action<object>(this.ClickCommandExecute)));

  public bool IsFadingOut
  {
    get => this.isFadingOut;
    set
    {
      if (this.isFadingOut == value)
        return;
      this.isFadingOut = value;
      // Only a change to true starts the timer, whose tick calls ForceRemove one second later;
      // setting the value back to false does not stop a timer that is already running.
      if (this.isFadingOut)
      {
        DispatcherTimer dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher);
        dispatcherTimer.Interval = TimeSpan.FromSeconds(1.0);
        dispatcherTimer.Tick += new EventHandler(this.DispatcherTimerTickEventHandler);
        dispatcherTimer.IsEnabled = true;
      }
      // IsFadingOut is the only property here that raises PropertyChanged.
      this.OnPropertyChanged();
    }
  }

  public bool AutoWidth
  {
    get => this.autoWidth;
    set => this.autoWidth = value;
  }

  public int Priority
  {
    get => this.priority;
    set => this.priority = value;
  }

  public string Title
  {
    get => this.title;
    set => this.title = value;
  }

  public string Description
  {
    get => this.description;
    set => this.description = value;
  }

  public string SubText
  {
    get => this.subText;
    set => this.subText = value;
  }

  /// <summary>
  /// The default is 2 seconds; a value of exactly 0 makes Show start no timer, so the toast stays
  /// until Close is called.
  /// </summary>
  public float DisplayDurationInSeconds
  {
    get => this.displayDurationInSeconds;
    set => this.displayDurationInSeconds = value;
  }

  public string BackgroundColor
  {
    get => this.backgroundColor;
    set => this.backgroundColor = value;
  }

  public string ForegroundColor
  {
    get => this.foregroundColor;
    set => this.foregroundColor = value;
  }

  public void Show()
  {
    lock (this.syncRoot)
    {
      // A second call to Show returns without raising Shown again.
      if (this.wasShown)
        return;
      // At least one of the three texts must be non-empty, otherwise nothing is raised and
      // wasShown stays false.
      if (string.IsNullOrEmpty(this.Title) && string.IsNullOrEmpty(this.Description) && string.IsNullOrEmpty(this.SubText))
        throw new InvalidOperationException("Either Title, Description or SubText must be set");
      this.wasShown = true;
      // Handlers run while syncRoot is held, so they must not wait on another thread that calls
      // Show or Close on this toast.
      this.Shown?.Invoke(this);
      if (this.DisplayDurationInSeconds == 0.0)
        return;
      DispatcherTimer closeTimer = new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher);
      closeTimer.Interval = TimeSpan.FromSeconds(this.DisplayDurationInSeconds);
      // The timer is stopped first so it fires only once; Close(true) then takes the fade-out
      // path.
      closeTimer.Tick += (_, __) =>
      {
        closeTimer.Stop();
        this.Close(true);
      };
      closeTimer.IsEnabled = true;
    }
  }

  public event ToastMessageEventHandler Clicked;

  public void Close(bool allowFadeOut)
  {
    lock (this.syncRoot)
    {
      // Close is ignored before Show has succeeded or once the toast has been removed.
      if (!this.wasShown || this.isRemoved)
        return;
      if (allowFadeOut)
        this.IsFadingOut = true;
      else
        this.ForceRemove();
    }
  }

  private void DispatcherTimerTickEventHandler(object sender, EventArgs e)
  {
    (sender as DispatcherTimer)?.Stop();
    this.ForceRemove();
  }

  /// <summary>
  /// Reached both from Close under the lock and from the fade timer on the dispatcher thread; the
  /// isRemoved check makes any later call return early.
  /// </summary>
  private void ForceRemove()
  {
    if (this.isRemoved)
      return;
    this.isRemoved = true;
    ToastMessageEventHandler closed = this.Closed;
    if (closed != null)
      closed(this);
    // Dispose runs only after the Closed handlers have returned.
    this.Dispose();
  }

  internal void AddShownHandler(ToastMessageEventHandler handler) => this.Shown += handler;

  internal void RemoveShownHandler(ToastMessageEventHandler handler) => this.Shown -= handler;

  internal void AddClosedHandler(ToastMessageEventHandler handler) => this.Closed += handler;

  internal void RemoveClosedHandler(ToastMessageEventHandler handler) => this.Closed -= handler;

  public event PropertyChangedEventHandler PropertyChanged;

  protected void OnPropertyChanged([CallerMemberName] string name = null)
  {
    PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
    if (propertyChanged == null)
      return;
    propertyChanged(this, new PropertyChangedEventArgs(name));
  }

  protected static bool HasPropertyChanged(
    PropertyChangedEventArgs args,
    string propertyName)
  {
    // An empty or null name means that every property changed, so it matches any propertyName.
    return string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == propertyName;
  }

  private void ClickCommandExecute(object param)
  {
    // Later clicks do nothing. The toast is closed without fading before Clicked handlers run.
    if (this.clickCommandExecuted)
      return;
    this.clickCommandExecuted = true;
    this.Close(false);
    this.Clicked?.Invoke(this);
  }
}
