/*
 * Holds the remaining session time and raises change notifications for both the TimeSpan and its
 * text form, so the minutes:seconds label updates with it.
 */
using System;
using GarmeVan.Modules.UI.Dialogs.Base;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows
{
    public class RemainingSessionTimeViewModel : GarmeVanWindowViewModelBase
    {
        private TimeSpan _remainingTime;

        public TimeSpan RemainingTime
        {
            get => _remainingTime;
            set
            {
                _remainingTime = value;
                OnPropertyChanged(nameof(RemainingTime));
                OnPropertyChanged(nameof(RemainingTimeText));
            }
        }

        /// <summary>
        /// Hours are dropped: 1 h 5 min 3 s formats as 05:03.
        /// </summary>
        public string RemainingTimeText => RemainingTime.ToString("mm\\:ss");

        public string Description => GetString("$Modules/Dialogs:RemainingSessionTime.Description");

    }
}
