/*
 * Exposes the time formatter as a configurable component that registers itself as ITimeFormatter.
 * Initialize stores the arguments and registers the service. The real k_TimeFormatter is built
 * lazily on the first formatting call, from the configured ids and the IStringTable found through
 * the service locator. Every interface method then forwards to that cached instance. Dispose
 * unregisters the service and drops the cache, the settings and the locator.
 */
using System;
using Dralevio.Common.Components;
using Dralevio.Common.Text;
namespace Dralevio.Common.Text
{
    /// <summary>
    /// Ties the component to k_TimeFormatterArguments as the type of its configuration.
    /// </summary>
    [ComponentConfigurationType(typeof(k_TimeFormatterArguments))]
    public class k_TimeFormatterComponent : k_Component<k_TimeFormatterArguments>, ITimeFormatter
    {
        /// <summary>
        /// Cached formatter, built on demand by TimeFormatter. It is reset to null in Initialize
        /// and Dispose so that a later build reads current settings.
        /// </summary>
        private ITimeFormatter mk_TimeFormatter;

        public override void Initialize(IServiceLocator ak_SvLocator, Object ak_Arguments)
        {
            base.Initialize(ak_SvLocator, ak_Arguments);

            // With no settings present, an empty arguments object is used, so every id is 0.
            if (mk_Settings == null)
                mk_Settings = new k_TimeFormatterArguments();

            // Clearing the cache forces the next formatting call to rebuild from the settings and
            // locator just supplied.
            mk_TimeFormatter = null;

            TryRegister<ITimeFormatter>(this);
        }


        public override void Dispose()
        {
            UnregisterServices(false);

            mk_TimeFormatter = null;
            mk_Settings = null;
            mk_SvLocator = null;
        }


        /// <summary>
        /// Builds the formatter only when none is cached and a locator is set. The string table is
        /// looked up once, at that build. A table registered later is not seen until Initialize
        /// clears the cache. If Find returns null, the formatter falls back to its built-in
        /// patterns.
        /// </summary>
        private ITimeFormatter TimeFormatter
        {
            get
            {
                if (mk_TimeFormatter == null && mk_SvLocator != null)
                    mk_TimeFormatter = new k_TimeFormatter(
                        mk_SvLocator.Find<IStringTable>(),
                        mk_Settings.NegativeId,
                        mk_Settings.F1DaysId,
                        mk_Settings.F1HoursId,
                        mk_Settings.F1MinutesId,
                        mk_Settings.F1SecondsId,
                        mk_Settings.F1DaysShortId,
                        mk_Settings.F1HrsShortId,
                        mk_Settings.F1MinShortId,
                        mk_Settings.F1SecShortId,
                        mk_Settings.F2DHId,
                        mk_Settings.F2HMId,
                        mk_Settings.F2MId,
                        mk_Settings.F2SId,
                        mk_Settings.F2DaysHrsShortId,
                        mk_Settings.F2HrsMinShortId,
                        mk_Settings.F2MinShortId,
                        mk_Settings.F2SecShortId,
                        mk_Settings.F2DaysHoursId,
                        mk_Settings.F2HoursMinutesId,
                        mk_Settings.F2MinutesId,
                        mk_Settings.F2SecondsId,
                        mk_Settings.DhmDHMId,
                        mk_Settings.DhmHMId,
                        mk_Settings.DhmMId,
                        mk_Settings.DhmsDHMSId,
                        mk_Settings.DhmsHMSId,
                        mk_Settings.DhmsMSId,
                        mk_Settings.DhmsSId,
                        mk_Settings.DaysHoursMinId,
                        mk_Settings.HoursMinId,
                        mk_Settings.MinSecId,
                        mk_Settings.SecId
                        );
                return mk_TimeFormatter;
            }
        }

        /// <summary>
        /// The interface members are implemented explicitly, so they can be called only through an
        /// ITimeFormatter reference.
        /// </summary>
        String ITimeFormatter.Format1DayHourMinuteSecond(TimeSpan ak_Interval)
        {
            return TimeFormatter.Format1DayHourMinuteSecond(ak_Interval);
        }

        String ITimeFormatter.Format1DayHourMinSec(TimeSpan ak_Interval)
        {
            return TimeFormatter.Format1DayHourMinSec(ak_Interval);
        }

        String ITimeFormatter.Format2DHMS(TimeSpan ak_Interval)
        {
            return TimeFormatter.Format2DHMS(ak_Interval);
        }

        String ITimeFormatter.Format2DaysHrsMinSec(TimeSpan ak_Interval)
        {
            return TimeFormatter.Format2DaysHrsMinSec(ak_Interval);
        }

        String ITimeFormatter.Format2DayHourMinuteSecond(TimeSpan ak_Interval)
        {
            return TimeFormatter.Format2DayHourMinuteSecond(ak_Interval);
        }

        String ITimeFormatter.FormatDHM(TimeSpan ak_Interval)
        {
            return TimeFormatter.FormatDHM(ak_Interval);
        }

        String ITimeFormatter.FormatDHMS(TimeSpan ak_Interval)
        {
            return TimeFormatter.FormatDHMS(ak_Interval);
        }

        String ITimeFormatter.FormatDayHourMinSec(TimeSpan ak_Interval)
        {
            return TimeFormatter.FormatDayHourMinSec(ak_Interval);
        }
    }
}
