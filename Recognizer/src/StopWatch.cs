using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Recognizer
{
    /// <summary>
    /// Accurate timing since QueryPerformance* is used on widnows
    /// </summary>
    public class StopWatch
    { 
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool QueryPerformanceFrequency(out long frequency);

        /// <summary>
        /// Clock ticks per second
        /// </summary>
        private readonly long frequency;

        /// <summary>
        /// Checks whether we're within a time-measurement
        /// </summary>
        private bool running;

        /// <summary>
        /// Measured time duration in seconds
        /// </summary>
        public readonly List<double> Durations = new List<double>();

        /// <summary>
        /// Clock tick counter.
        /// </summary>
        private long startTime;

        /// <summary>
        /// Fails fast when the platform has no high-resolution counter, so every later duration
        /// divides by a nonzero tick rate.
        /// </summary>
        public StopWatch()
        {
            // Get the special frequency
            // This is the amount of ticks that are counted per second
            if (!QueryPerformanceFrequency(out frequency))
                throw new System.ComponentModel.Win32Exception("Query performance is not supported.");
        }

        public void Start()
        {
            // Only one measurement may be open at a time; a nested Start would overwrite the start
            // tick.
            if (running)
                throw new InvalidOperationException("Cannot start a new measurement while another is running.");

            running = true;

            // Get the time-tick now
            QueryPerformanceCounter(out startTime);
        }

        /// <summary>
        /// Each completed Start/Stop pair appends exactly one duration in seconds, e.g. 3000 ticks
        /// at 1000000 ticks per second gives 0.003.
        /// </summary>
        public double Stop()
        {
            if (!running)
                throw  new InvalidOperationException("Cannot stop a measurement if there is no running one.");

            // Get the time-tick now
            long endTime;
            QueryPerformanceCounter(out endTime);

            // Compute the duration in seconds
            double duration = (endTime - startTime) / (double)this.frequency;
            Durations.Add(duration);

            // Cleared only after the duration is recorded, so a failed Stop leaves the measurement
            // open.
            running = false;
            return duration;
        }

        public void Reset()
        {
            if (running)
                throw new InvalidOperationException("Cannot reset a running stop-watch.");

            this.Durations.Clear();
        }

        /// <summary>
        /// Throws on an empty list, so call only after at least one Stop.
        /// </summary>
        public double Average { get { return Durations.Average(); } }
        /// <summary>
        /// Takes the upper middle element for even counts, e.g. sorted {1, 2, 3, 4} gives 3; throws
        /// when no durations exist.
        /// </summary>
        public double Median { get { var dist = Distribution; return dist[dist.Length / 2]; } }
        public double[] Distribution
        {
            get
            {
                double[] dist = Durations.ToArray();
                Array.Sort(dist);
                return dist;
            }
        }

        public override string ToString()
        {
            // Durations are rounded to three decimals, i.e. millisecond resolution.
            return Utils.PrintCollection(Durations, "; ", (d => Math.Round(d, 3).ToString()));
        }
    }
}
