/*
 * Shows a warning window that counts down from the activity tracker's idle-imminent timeout, one
 * second per step, until the time reaches zero or the window closes. The window changes the view
 * model's RemainingTime. The view model clamps that value at zero and announces changes to both
 * the value and its mm:ss text.
 */
using System;
using System.Threading.Tasks;
using GarmeVan.Common;
using GarmeVan.Modules.Contracts.ActivityTracker;
using GarmeVan.WPF.Controls;
using DryIoc;
using GarmeVan.Modules.UI.Dialogs.Base;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows
{
  /// <exclude />
  public partial class IdleImminent : GarmeVanWindow
  {
    private readonly IActivityTracker activityTracker;
    private readonly IdleImminentViewModel viewModel;

    /// <summary>
    /// Set by the Closed handler so that the Loaded countdown loop stops after the window goes
    /// away.
    /// </summary>
    private bool isClosed = false;

    public IdleImminent(IContainer container, IActivityTracker activityTracker)
    {
      this.activityTracker = activityTracker;

      lock (GlobalWpfLock.SyncRoot)
      {
        this.InitializeComponent();  
      }

      this.viewModel = container.New<IdleImminentViewModel>();
      // Setting the time here lets the text show the full timeout before Loaded runs.
      this.viewModel.RemainingTime = TimeSpan.FromSeconds(activityTracker.IdleImminentTimeoutInSeconds);
      this.DataContext = this.viewModel;

      this.Loaded += async (o, e) =>
                     {
                       // The time is reset on Loaded, so the countdown starts from the full
                       // timeout even if the window was built earlier.
                       this.viewModel.RemainingTime = TimeSpan.FromSeconds(this.activityTracker.IdleImminentTimeoutInSeconds);
                       // For example, a 30 second timeout gives 30 one-second steps. The await
                       // resumes on the UI thread, so the view model is updated there.
                       while (!this.isClosed && (this.viewModel.RemainingTime > TimeSpan.Zero))
                       {
                         await Task.Delay(1000);
                         this.viewModel.RemainingTime -= TimeSpan.FromSeconds(1);
                       }
                     };

      this.Closed += (o, e) => { this.isClosed = true; };
    }
  }

  #region ViewModel

  /// <exclude />
  public class IdleImminentViewModel : GarmeVanWindowViewModelBase
  {
    #region Fields

    private TimeSpan remainingTime;

    #endregion

    public TimeSpan RemainingTime
    {
      get => this.remainingTime;
      set
      {
        this.remainingTime = value;
        // Negative values are clamped, so the countdown display never goes below 00:00.
        if (this.remainingTime < TimeSpan.Zero)
        {
          this.remainingTime = TimeSpan.Zero;
        }
        this.OnPropertyChanged(nameof(RemainingTime));
        this.OnPropertyChanged(nameof(RemainingTimeText));
      }
    }

    public string Headline => this.GetString(nameof(this.Headline));

    public string Description => this.GetString(nameof(this.Description));

    /// <summary>
    /// Hours are dropped. For example, 90 seconds shows as 01:30, and 3700 seconds shows as 01:40.
    /// </summary>
    public string RemainingTimeText => this.RemainingTime.ToString(@"mm\:ss");
  }

  #endregion
}
