/*
 * Paces packet sending by reporting how long a caller must still wait before the next packet. That
 * wait combines a start-up suppression window, a minimum interval between packets and an optional
 * short delay after data reappears. SetDataState and ForceSending shift lastPacketSending so that
 * MinTimeUntilNextPacket computes the intended remaining wait. All times are UTC, and a remaining
 * wait of 50 ms or less counts as expired.
 */
namespace Dralevio.Framework.Net.DataSources
{
    using System;

    public class DelayStrategy : IDataSourceDelay
    {
        private TimeSpan minDelayBetweenPackets;
        /// <summary>
        /// Until this instant the getter reports the remaining suppression instead of the packet
        /// interval; MinValue means no suppression.
        /// </summary>
        private DateTime suppressedProcessingTime;
        private DateTime lastPacketSending;
        private readonly TimeSpan delayAfterHasDataChanged;
        private bool hasData;

        public DelayStrategy(
            TimeSpan delayAtStart,
            TimeSpan minDelayBetweenPackets,
            TimeSpan delayAfterHasDataChangedBeforeSendPacket)
            : this(delayAtStart, minDelayBetweenPackets, delayAfterHasDataChangedBeforeSendPacket, false)
        {
        }

        public DelayStrategy(
            TimeSpan delayAtStart,
            TimeSpan minDelayBetweenPackets,
            TimeSpan delayAfterHasDataChangedBeforeSendPacket,
            bool firstSendingImmediately)
            : this(minDelayBetweenPackets, delayAfterHasDataChangedBeforeSendPacket, firstSendingImmediately)
        {
            this.suppressedProcessingTime = DateTime.UtcNow + delayAtStart;
        }

        public DelayStrategy(
            TimeSpan minDelayBetweenPackets,
            TimeSpan delayAfterHasDataChangedBeforeSendPacket,
            bool firstSendingImmediately)
        {
            this.SetBaseDelaying(minDelayBetweenPackets);
            // MinValue makes the elapsed time huge, so the first packet is due at once, while
            // UtcNow makes the first packet wait a full interval.
            this.lastPacketSending = firstSendingImmediately ? DateTime.MinValue : DateTime.UtcNow;
            this.delayAfterHasDataChanged = delayAfterHasDataChangedBeforeSendPacket;
            this.suppressedProcessingTime = DateTime.MinValue;
        }

        public DelayStrategy(
            TimeSpan minDelayBetweenPackets,
            bool firstSendingImmediately)
            : this(minDelayBetweenPackets, TimeSpan.Zero, firstSendingImmediately)
        {
        }

        public bool HasData => this.hasData;

        private void SetHasData(bool val)
        {
            this.hasData = val;
        }

        public TimeSpan MinTimeUntilNextPacket
        {
            get
            {
                // Without data the full interval is reported, however much time has elapsed.
                if (!this.HasData)
                {
                    return this.minDelayBetweenPackets;
                }

                TimeSpan suppressionTime = this.GetSuppressionTime();
                if (suppressionTime > TimeSpan.Zero)
                {
                    return suppressionTime;
                }

                TimeSpan delay = DateTime.UtcNow - this.lastPacketSending;
                // With a 1 s interval, 400 ms elapsed leaves 600 ms, but 960 ms elapsed gives zero
                // because of the 50 ms slack. A send stamp in the future gives a negative elapsed
                // time, which also gives zero.
                if (delay + TimeSpan.FromMilliseconds(50) > this.minDelayBetweenPackets || delay.Ticks < 0)
                {
                    return TimeSpan.Zero;
                }

                return this.minDelayBetweenPackets - delay;
            }
        }

        private TimeSpan GetSuppressionTime()
        {
            TimeSpan delta = this.suppressedProcessingTime - DateTime.UtcNow;
            if (delta <= TimeSpan.FromMilliseconds(50))
            {
                return TimeSpan.Zero;
            }

            return delta;
        }

        public void ForceSending(TimeSpan afterDelay)
        {
            this.SetHasData(true);
            // Backdates the send stamp so exactly afterDelay remains: with a 1 s interval and 200
            // ms, the stamp is 800 ms ago. An afterDelay longer than the interval puts the stamp
            // in the future, which the getter treats as due now.
            TimeSpan neededDelay = this.minDelayBetweenPackets - afterDelay;
            this.lastPacketSending = DateTime.UtcNow - neededDelay;
        }

        public void SetBaseDelaying(TimeSpan delaying)
        {
            // Only a strictly positive delay satisfies the range condition.
            Microsoft.Requires.Range(delaying > TimeSpan.Zero, nameof(delaying));
            this.minDelayBetweenPackets = delaying;
        }

        public void SetDataState(bool hasData)
        {
            if (this.HasData && !hasData)
            {
                // Losing data restarts the interval from now.
                this.lastPacketSending = DateTime.UtcNow;
            }
            else if (!this.HasData && hasData && this.delayAfterHasDataChanged != TimeSpan.Zero &&
                (DateTime.UtcNow - this.lastPacketSending) > this.minDelayBetweenPackets)
            {
                // After an idle spell longer than the interval, the stamp is set so only
                // delayAfterHasDataChanged remains, for example 100 ms instead of zero.
                this.lastPacketSending = DateTime.UtcNow - this.minDelayBetweenPackets + this.delayAfterHasDataChanged;
            }

            this.SetHasData(hasData);
        }
    }
}
