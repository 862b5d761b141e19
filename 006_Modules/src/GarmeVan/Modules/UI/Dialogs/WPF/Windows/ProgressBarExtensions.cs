/*
 * Animates a progress bar's Value from its current value to the given target over the given
 * duration, replacing any animation already running on Value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows
{
    public static class ProgressBarExtensions
    {
        public static void SetPercent(this ProgressBar progressBar, double percentage, TimeSpan duration)
        {

            var animation = new DoubleAnimation(percentage, duration);
            progressBar.BeginAnimation(RangeBase.ValueProperty, animation);
        }
    }
}
