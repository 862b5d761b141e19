/*
 * Shows a message box whose buttons record a DialogCloseResult, and which can run a progress
 * storyboard that force-closes the dialog when it completes. Any user interaction hides the
 * progress bar first, which cancels that automatic close: a mouse move of 10 pixels or more, a
 * mouse up, or a key press. Escape always force-closes. ReloadSettings swaps the settings and
 * restarts the animation.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DryIoc;
using GarmeVan.Common;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows
{
  public partial class MessageBox : MessageBoxBase
  {
    /// <summary>
    /// Resource key used to look up the force-close storyboard in progressBar.Resources.
    /// </summary>
    internal static readonly string ForceCloseStoryboardKey = StringResolver.GetString(-1889642148);

    private readonly MessageBoxViewModel viewModel;
    /// <summary>
    /// The first pointer position recorded while the progress bar is shown; later moves are
    /// measured from it.
    /// </summary>
    private Point? tapStart = null;

    public MessageBox(IContainer container, Contracts.UI.Dialogs.MessageBoxSettings settings)
    {
      // The container builds the view model, with its MessageBoxSettings parameter resolved to
      // this exact settings instance.
      this.viewModel = container.New<MessageBoxViewModel>(Made.Of(parameters: Parameters.Of.Type<Contracts.UI.Dialogs.MessageBoxSettings>(request => settings)));
      this.DataContext = this.viewModel;

      // Hiding the progress bar on close makes a storyboard that completes later skip ForceClose.
      this.Closed += MessageBox_Closed;

      lock (GlobalWpfLock.SyncRoot)
      {
        this.InitializeComponent();
      }
    }

    private void MessageBox_Closed(object sender, EventArgs e)
    {
      this.viewModel.ShowProgressBar = false;
    }

    private void TouchLockControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
      if (this.viewModel.ShowProgressBar)
      {
        var position = Mouse.GetPosition(this);
        if (!this.tapStart.HasValue)
        {
          this.tapStart = position;
        }
        // Euclidean distance from the start point. For example, a start of (0,0) and a position of
        // (6,8) give 10, which hides the bar.
        var dist = Math.Sqrt((position.X - this.tapStart.Value.X) * (position.X - this.tapStart.Value.X) + (position.Y - this.tapStart.Value.Y) * (position.Y - this.tapStart.Value.Y));

        if (dist >= 10)
        {
          this.viewModel.ShowProgressBar = false;
        }
      }
    }

    private void TouchLockControl_MouseUp(object sender, MouseButtonEventArgs e)
    {
      if (this.viewModel.ShowProgressBar)
      {
        this.viewModel.ShowProgressBar = false;
      }
    }

    /// <summary>
    /// The button handlers only set Result.
    /// </summary>
    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
      this.Result = Contracts.UI.Dialogs.DialogCloseResult.Ok;
    }

    private void YesButton_Click(object sender, RoutedEventArgs e)
    {
      this.Result = Contracts.UI.Dialogs.DialogCloseResult.Yes;
    }

    private void NoButton_Click(object sender, RoutedEventArgs e)
    {
      this.Result = Contracts.UI.Dialogs.DialogCloseResult.No;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      this.Result = Contracts.UI.Dialogs.DialogCloseResult.Cancel;
    }

    private void TouchLockControl_KeyDown(object sender, KeyEventArgs e)
    {
      if (this.viewModel.ShowProgressBar)
      {
        this.viewModel.ShowProgressBar = false;
      }
      // Escape force-closes whether or not the progress bar is showing.
      if (e.Key == Key.Escape) 
      {
        this.ForceClose();
      }
    }

    private void ForceCloseAnimation_Completed(object sender, EventArgs e)
    {
      // The close happens only if no interaction has hidden the bar before the animation finished.
      if (this.viewModel.ShowProgressBar)
      {
        this.ForceClose();
      }
    }

    internal void ReloadSettings(Contracts.UI.Dialogs.MessageBoxSettings settings)
    {
      if (settings != null)
      {
        this.viewModel.UpdateSettings(settings);
      }
      // The animation is restarted even when settings is null.
      this.ScheduleProgressAnimation();
    }

    internal void ScheduleProgressAnimation()
    {
      // InvokeAsync queues the work on the window's dispatcher, so the bar is shown and the
      // storyboard begun on the UI thread after current work finishes.
      this.Dispatcher.InvokeAsync(new Action(() =>
                                             {
                                               this.viewModel.ShowProgressBar = true;
                                               var forceCloseDialogStoryboard = (System.Windows.Media.Animation.Storyboard)this.progressBar.Resources[ForceCloseStoryboardKey];
                                               forceCloseDialogStoryboard.Begin(this.progressBar);
                                             }));
    }
  }
}
