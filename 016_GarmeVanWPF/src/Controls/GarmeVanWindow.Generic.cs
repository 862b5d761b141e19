/*
 * Window whose protected Result setter stores the value and then force-closes.
 */
namespace GarmeVan.WPF.Controls;

public class GarmeVanWindow<TDialogResult> : GarmeVanWindow {

	private TDialogResult? result;
	public virtual TDialogResult? Result {
		get => result;
		protected set {
			result = value;
			ForceClose();
		}
	}
}
