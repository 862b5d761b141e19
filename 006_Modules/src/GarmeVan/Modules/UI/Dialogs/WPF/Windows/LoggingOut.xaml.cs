/*
 * Shows a logging-out window whose only content is a localized description.
 */
using GarmeVan.Common;
using GarmeVan.WPF.Controls;
using DryIoc;
using GarmeVan.Modules.UI.Dialogs.Base;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows
{
  /// <exclude />
  public partial class LoggingOut : GarmeVanWindow
  {
    public LoggingOut(IContainer container)
    {
      // The DataContext is set before InitializeComponent, so bindings resolve against it when the
      // XAML loads.
      this.DataContext = container.New<LoggingOutViewModel>();

      lock (GlobalWpfLock.SyncRoot)
      {
        this.InitializeComponent();
      }
    }
  }

  #region ViewModel

  /// <exclude />
  public class LoggingOutViewModel : GarmeVanWindowViewModelBase
  {
    public string Description => this.GetString(nameof(this.Description));
  }

  #endregion
}
