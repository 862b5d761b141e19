/*
 * Base for data sources whose readiness is paced by an IDataSourceDelay. Data-state changes are
 * forwarded to the delay, and the source reports data only when it has some and the delay says the
 * next packet is due now.
 */
namespace Dralevio.Framework.Net.DataSources
{
    using System;
    using Diagnostic;

    public abstract class DelayedDataSource<TData, TResult> : DataSourceBase<TData, TResult>
    {
        protected readonly IDataSourceDelay delay;

        protected DelayedDataSource(ILogger logger, string name, IDataSourceDelay delay, bool hasData)
            : base(logger, name)
        {
            this.delay = delay;
            this.cachedHasData = hasData;
            this.delay.SetDataState(hasData);
        }

        protected override void UpdateHasData(bool hasData)
        {
            this.delay.SetDataState(hasData);
            base.UpdateHasData(hasData);
        }

        protected void SetDelaying(TimeSpan delaying)
        {
            this.delay.SetBaseDelaying(delaying);
        }

        public override TimeSpan NextDataTime
        {
            get { return this.delay.MinTimeUntilNextPacket; }
        }

        /// <summary>
        /// Both conditions are needed, so pending data still reads as absent while a wait remains.
        /// </summary>
        public override bool HasData => this.cachedHasData && this.NextDataTime <= TimeSpan.Zero;

        public override string ToString()
        {
            return this.Name + "[" + this.Target + "]";
        }
    }
}
