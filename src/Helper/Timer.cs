/*
 * Static helpers for rough wall-clock timing with DateTime.Now: read Start to get the current
 * time, then pass it to Stop for the elapsed span or to pStop to write that span to debug output.
 */
using System.Diagnostics;
using System;

namespace ChartSellaVik.Helper
{
    public class Timer
    {
        public static DateTime Start
        {
            get
            {
                return System.DateTime.Now;
            }
        }

        public static TimeSpan Stop(DateTime Start)
        {
            return System.DateTime.Now - Start;
        }

        public static void pStop(DateTime Start)
        {
            Debug.WriteLine((System.DateTime.Now - Start).ToString());
        }
    }
}
