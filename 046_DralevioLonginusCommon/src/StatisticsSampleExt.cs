/*
 * A serializable sample of a UTC timestamp and a value that implements IStatisticsSample<T>, plus
 * an extension that returns the concrete type. ToStatisticsSample returns the same instance when
 * it already is a k_StatisticsSample<T>, and otherwise copies UtcTimeStamp and Value into a new
 * one.
 */
using System;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common
{
    [DataContract]
    public class k_StatisticsSample<T> : IStatisticsSample<T>
    {
        public k_StatisticsSample()
        {
        }

        public k_StatisticsSample(DateTime ar_UtcTimeStamp, T ak_Value)
        {
            mr_UtcTimeStamp = ar_UtcTimeStamp;
            mk_Value = ak_Value;
        }

        /// <summary>
        /// A null sample throws NullReferenceException, because its members are read before the
        /// body runs.
        /// </summary>
        public k_StatisticsSample(IStatisticsSample<T> ak_Sample):
            this(
                ak_Sample.UtcTimeStamp,
                ak_Sample.Value)
        {
        }

        [DataMember]
        public DateTime UtcTimeStamp
        {
            get { return mr_UtcTimeStamp; }
            set { mr_UtcTimeStamp = value; }
        }

        [DataMember]
        public T Value
        {
            get { return mk_Value; }
            set { mk_Value = value; }
        }

        private DateTime mr_UtcTimeStamp;
        private T        mk_Value;
    }

    public static class StatisticsSampleExt
    {
        public static k_StatisticsSample<T> ToStatisticsSample<T>(this IStatisticsSample<T> ak_Sample)
        {
            // For a null argument, as yields null, which then reaches the copy constructor and
            // throws there.
            k_StatisticsSample<T> sample = ak_Sample as k_StatisticsSample<T>;
            if (null == sample)
                sample = new k_StatisticsSample<T>(ak_Sample);
            return sample;
        }
    }
}
