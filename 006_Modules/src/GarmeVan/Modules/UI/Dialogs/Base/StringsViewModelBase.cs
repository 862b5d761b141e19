/*
 * Does the same "@" routing as GarmeVanWindowViewModelBase, with no design-mode placeholders,
 * options or token replacement. Both services are required, since the constructor subscribes to
 * LanguageChanged at once.
 */
using System;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.WPF.ViewModels;

namespace GarmeVan.Modules.UI.Dialogs.Base
{
	public abstract class StringsViewModelBase : ViewModelBase
	{
		public StringsViewModelBase(IEnvironment environment, ILocalization localization)
		{
			this.environment = environment;
			this.localization = localization;
			localization.LanguageChanged += delegate(string lang)
			{
				base.OnPropertyChanged(string.Empty);
			};
		}

		protected string GetString(string id)
		{
            string result = this.localization.GetString(id, null);
			return result;
		}

		protected string Expand(string input)
		{
			string result = this.environment.Expand(input, null);
			return result;
		}

        /// <summary>
        /// Input must not be null. A "@" prefix selects a localization lookup, and any other text
        /// is expanded.
        /// </summary>
        protected string Translate(string input)
        {
            if (!input.StartsWith("@") || input.StartsWith("@@"))
            {
                return Expand(input);
            }
            return GetString(input.Substring(1));
        }

		private readonly IEnvironment environment;

		private readonly ILocalization localization;
	}
}
