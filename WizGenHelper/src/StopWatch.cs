/*
 * Measures wall-clock time between Start and Stop using DateTime.Now, with DateTime.MinValue
 * marking a start or stop time not yet set.
 */
using System;

namespace WizGenHelper
{
    public class StopWatch
    {
        DateTime startTime = DateTime.MinValue;
        DateTime endTime = DateTime.MinValue;
        public StopWatch()
            : this(false)
        { }

        public StopWatch(bool autoStart)
        {
            if (autoStart)
                Start();
        }

        public void Start()
        {
            startTime = DateTime.Now;
        }

        public void Stop()
        {
            endTime = DateTime.Now;
        }

        /// <summary>
        /// Clears the stop time and restarts at once, unlike a fresh instance, which reports "N/A"
        /// until Start.
        /// </summary>
        public void Reset()
        {
            endTime = DateTime.MinValue;
            Start();
        }

        public string ElapsedTime()
        {
            if (startTime == DateTime.MinValue)
                return "N/A";
            else
            {
                // While not stopped, time is measured up to now. Example: 125.5 s gives
                // TotalMinutes 2.09, formatted as "02m:05s:500ms"; minutes are whole total
                // minutes, seconds and milliseconds the remainder.
                DateTime e = endTime;
                if (e == DateTime.MinValue)
                    e = DateTime.Now;

                TimeSpan ts = e - startTime;
                return string.Format("{0:#00m}:{1:00}s:{2:00}ms",
                                        (int)ts.TotalMinutes,
                                        ts.Seconds,
                                        ts.Milliseconds);
            }
        }
    }
}
