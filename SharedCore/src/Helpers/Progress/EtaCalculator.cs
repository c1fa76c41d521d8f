using System;
using System.Collections.Generic;

namespace SharedCore.Helpers.Progress
{
    /// <summary>
    /// Estimates the time left of a job from how fast its progress moved lately.
    /// </summary>
    public interface IEtaCalculator
    {
        /// <summary>
        /// Estimated time remaining.
        /// </summary>
        TimeSpan ETR { get; }

        bool ETAIsAvailable { get; }

        void Reset();

        /// <summary>
        /// Reports that done of total units are finished.
        /// </summary>
        void Update(int done, int total);

        /// <summary>
        /// Reports the finished share, from 0.0 to 1.0.
        /// </summary>
        void Update(double progress);
    }
}

namespace SharedCore.Analytics
{
    using SharedCore.Helpers.Progress;

    /// <summary>
    /// Keeps the progress readings of a sliding time window and extrapolates the time left from
    /// the first and last of them.
    /// </summary>
    public class EtaCalculator : IEtaCalculator
    {
        private readonly int minimumData;
        private readonly TimeSpan maximumDuration;
        private readonly Queue<KeyValuePair<DateTime, double>> readings = new Queue<KeyValuePair<DateTime, double>>();

        /// <param name="minimumData">Readings needed before an estimate is given.</param>
        /// <param name="maximumDurationSeconds">Readings older than this many seconds are dropped.</param>
        public EtaCalculator(int minimumData, double maximumDurationSeconds)
        {
            this.minimumData = Math.Max(2, minimumData);
            this.maximumDuration = TimeSpan.FromSeconds(maximumDurationSeconds);
        }

        public bool ETAIsAvailable
        {
            get
            {
                lock (readings)
                {
                    if (readings.Count < minimumData)
                    {
                        return false;
                    }
                    var first = FirstReading();
                    var last = LastReading();
                    return last.Value > first.Value && last.Key > first.Key;
                }
            }
        }

        public TimeSpan ETR
        {
            get
            {
                lock (readings)
                {
                    if (readings.Count < 2)
                    {
                        return TimeSpan.Zero;
                    }

                    var first = FirstReading();
                    var last = LastReading();
                    double progressed = last.Value - first.Value;
                    if (progressed <= 0)
                    {
                        return TimeSpan.Zero;
                    }

                    double secondsPerUnit = (last.Key - first.Key).TotalSeconds / progressed;
                    double remaining = Math.Max(0, 1.0 - last.Value);
                    TimeSpan sinceLast = DateTime.UtcNow - last.Key;
                    double seconds = Math.Max(0, remaining * secondsPerUnit - sinceLast.TotalSeconds);
                    return TimeSpan.FromSeconds(seconds);
                }
            }
        }

        public void Reset()
        {
            lock (readings)
            {
                readings.Clear();
            }
        }

        public void Update(int done, int total)
        {
            Update(total <= 0 ? 0.0 : (double)done / total);
        }

        public void Update(double progress)
        {
            lock (readings)
            {
                DateTime now = DateTime.UtcNow;
                readings.Enqueue(new KeyValuePair<DateTime, double>(now, progress));
                while (readings.Count > minimumData && now - readings.Peek().Key > maximumDuration)
                {
                    readings.Dequeue();
                }
            }
        }

        private KeyValuePair<DateTime, double> FirstReading()
        {
            return readings.Peek();
        }

        private KeyValuePair<DateTime, double> LastReading()
        {
            KeyValuePair<DateTime, double> last = default;
            foreach (var reading in readings)
            {
                last = reading;
            }
            return last;
        }
    }
}
