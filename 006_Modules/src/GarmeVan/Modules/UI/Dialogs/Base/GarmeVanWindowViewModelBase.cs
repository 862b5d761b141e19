/*
 * Turns text ids into display strings for dialog view models. Text that starts with a single "@"
 * is looked up in localization with the "@" removed. Any other text, including text starting with
 * "@@", goes through environment expansion unchanged. Either result can then have "@key" tokens
 * replaced from a dictionary. In design mode, fixed placeholders are returned in place of service
 * calls. A language change raises a property change with an empty name, so WPF bindings re-read
 * every property.
 */
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.WPF.ViewModels;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GarmeVan.Modules.UI.Dialogs.Base
{
    public abstract class GarmeVanWindowViewModelBase : ViewModelBase
    {
        protected readonly IEnvironment environment;
        protected readonly ILocalization localization;
        protected readonly GetStringOptions stringOptions;

        /// <summary>
        /// All services are optional, but outside design mode GetString needs localization and
        /// Expand needs environment.
        /// </summary>
        protected GarmeVanWindowViewModelBase(IEnvironment environment = null, ILocalization localization = null, GetStringOptions stringOptions = null)
        {
            this.environment = environment;
            this.localization = localization;
            this.stringOptions = stringOptions;
            if (localization != null)
            {
                localization.LanguageChanged += (lang) => OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Null input gives null. For example, in design mode "Title" returns "Design [Title]", and
        /// no lookup happens.
        /// </summary>
        protected string GetString(string input, Dictionary<string, string> stringReplacement = null)
        {
            if (input == null)
            {
                return null;
            }
            string translated;
            if (IsInDesignMode)
            {
                translated = "Design [" + input + "]";
            }
            else
            {
                translated = localization.GetString(input, stringOptions);
            }
            return ReplaceStrings(translated, stringReplacement);
        }

        /// <summary>
        /// The ExpandOptions passed to the environment only carry this view model's stringOptions.
        /// </summary>
        protected string Expand(string input, Dictionary<string, string> stringReplacement = null)
        {
            if (input == null)
            {
                return null;
            }
            string expanded;
            if (IsInDesignMode)
            {
                expanded = "Expand [" + input + "]";
            }
            else
            {
                expanded = environment.Expand(input, new ExpandOptions
                {
                    StringOptions = stringOptions
                });
            }
            return ReplaceStrings(expanded, stringReplacement);
        }

        protected string Translate(string input, Dictionary<string, string> stringReplacement = null)
        {
            if (input == null)
            {
                return null;
            }
            if (!input.StartsWith("@") || input.StartsWith("@@"))
            {
                return Expand(input, stringReplacement);
            }
            return GetString(input.Substring(1), stringReplacement);
        }

        /// <summary>
        /// Pairs are applied one after another. A value inserted by one pair can therefore be
        /// matched by a later key.
        /// </summary>
        private static string ReplaceStrings(string text, Dictionary<string, string> stringReplacement)
        {
            if (stringReplacement == null || text == null)
            {
                return text;
            }
            foreach (KeyValuePair<string, string> current in stringReplacement)
            {
                text = ReplaceStrings(text, current.Key, current.Value, RegexOptions.None);
            }
            return text;
        }

        private static string ReplaceStrings(string text, string key, string value, RegexOptions options)
        {
            string pattern = Regex.Escape("@" + key) + "\\b";
            return Regex.Replace(text, pattern, value?.Replace("$", "$$"), options);
        }
    }
}
