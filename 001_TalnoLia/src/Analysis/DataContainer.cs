using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TalnoLia.Events;

namespace TalnoLia.Analysis
{
    /// <summary>
    /// Counters over the head samples the handler hands in. Rates and ratios cover the samples that
    /// arrived within the last second.
    /// </summary>
    public class DataContainer
    {
        #region static members

        private static readonly object DataContainerLock = new object();
        private static DataContainer _instance = null;

        #endregion

        /// <summary>
        /// Arrival (Stopwatch ticks), any eye tracked, both eyes tracked.
        /// </summary>
        private readonly Queue<Tuple<long, bool, bool>> recentSamples = new Queue<Tuple<long, bool, bool>>();
        private int count = 0;
        private long lastDiff = 0;

        public static DataContainer Instance
        {
            get
            {
                lock (DataContainerLock)
                {
                    return _instance ?? (_instance = new DataContainer());
                }
            }
        }

        /// <summary>
        /// The sample's timestamp is in Stopwatch ticks, the system-wide clock its arrival is read
        /// from.
        /// </summary>
        public void AddSample(HeadSampleEventArgs e)
        {
            lock (DataContainerLock)
            {
                long now = Stopwatch.GetTimestamp();
                count++;
                lastDiff = (long)((now - e.Sample.timestamp) * 1000000.0 / Stopwatch.Frequency);
                recentSamples.Enqueue(Tuple.Create(now, e.TrackingLeftBase || e.TrackingRightBase, e.TrackingLeftBase && e.TrackingRightBase));
                RemoveOldSamples();
            }
        }

        private void RemoveOldSamples()
        {
            long now = Stopwatch.GetTimestamp();
            while (recentSamples.Count > 0 && now - recentSamples.Peek().Item1 > Stopwatch.Frequency)
            {
                recentSamples.Dequeue();
            }
        }

        public int GetCount()
        {
            lock (DataContainerLock)
            {
                return count;
            }
        }

        /// <summary>
        /// Samples per second.
        /// </summary>
        public int GetFramerate()
        {
            lock (DataContainerLock)
            {
                RemoveOldSamples();
                return recentSamples.Count;
            }
        }

        /// <summary>
        /// Microseconds between the last sample's timestamp and its arrival.
        /// </summary>
        public long GetLastDiff()
        {
            lock (DataContainerLock)
            {
                return lastDiff;
            }
        }

        /// <summary>
        /// Share (0 to 1) of recent samples with at least one eye tracked.
        /// </summary>
        public double GetTrackingRatioAnyBase()
        {
            lock (DataContainerLock)
            {
                RemoveOldSamples();
                return recentSamples.Count == 0 ? 0 : recentSamples.Count(s => s.Item2) / (double)recentSamples.Count;
            }
        }

        /// <summary>
        /// Share (0 to 1) of recent samples with both eyes tracked.
        /// </summary>
        public double GetTrackingRatioBothBase()
        {
            lock (DataContainerLock)
            {
                RemoveOldSamples();
                return recentSamples.Count == 0 ? 0 : recentSamples.Count(s => s.Item3) / (double)recentSamples.Count;
            }
        }
    }
}
