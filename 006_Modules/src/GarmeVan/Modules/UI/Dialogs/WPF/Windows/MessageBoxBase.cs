using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.WPF.Controls;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows
{
  /// <summary>The XAML base of the message box window: a window that closes with a <see cref="DialogCloseResult"/>.</summary>
  public class MessageBoxBase : GarmeVanWindow<DialogCloseResult>
  {
  }
}
