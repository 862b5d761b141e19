/*
 * Validation rule that always reports the value as invalid, with no error content.
 */
using System.Globalization;
using System.Windows.Controls;

namespace GarmeVan.Startup.Ui.ViewModels.Dialogs
{
	public sealed class EmptyRule : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			return new ValidationResult(false, null);
		}
	}
}
