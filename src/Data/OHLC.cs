/*
 * Holds a price series as raw bars plus a view, which indicators and charts read through Count and
 * the indexed accessors. Add and FromFile fill the raw lists. The view lists are either the raw
 * list objects themselves (daily) or freshly built weekly aggregates. ChangePeriod and
 * RefreshPeriod rebuild the view, then raise DataChangedEvent followed by FinalDataChangedEvent.
 * In daily mode the view and raw lists are the same instances, so changes made through the view
 * also change the raw data. In weekly mode, bars added later appear only after the next refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ChartSellaVik.Data;
using System.Windows;
using ChartSellaVik.Helper;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Controls;

namespace ChartSellaVik.Data
{
    [Serializable]
    public class OHLC
    {
        public class VolumnSanityCheckFailedException : ApplicationException
        {
            public VolumnSanityCheckFailedException(string message)
                : base(message)
            {
            }
        }

        /// <summary>
        /// The view lists: Count, the accessors and the checks below read these, not the raw lists.
        /// </summary>
        public List<double> vClose, vOpen, vHigh, vLow, vVolume;

        public List<DateTime> vTime;
        /// <summary>
        /// Raw bars in the order they were added. Add grows all six lists together, so one index
        /// addresses one bar.
        /// </summary>
        public List<double> rClose = new List<double>(), rOpen = new List<double>(),
            rHigh = new List<double>(), rLow = new List<double>(), rVolume = new List<double>();

        public List<DateTime> rTime = new List<DateTime>();
        public object Tag;
        /// <summary>
        /// Number of raw bars whose open, high, low and close are all equal. It is a double so that
        /// the division below is floating-point.
        /// </summary>
        private double CountSame;
        public double PercentEmptyCandles
        {
            get
            {
                // This is a fraction from 0 to 1, not a percentage: 5 flat bars out of 200 give
                // 0.025. With no bars it is 0/0, which is NaN.
                return CountSame / rClose.Count;
            }
        }

        public int Count
        {
            get
            {
                return vClose.Count;
            }
        }

        public Periods Period;

        public OHLC()
        {
            vClose = rClose;
            vOpen = rOpen;
            vHigh = rHigh;
            vLow = rLow;
            vVolume = rVolume;
            vTime = rTime;
        }

        public void ChangePeriod(Periods newPeriod)
        {
            // The same period leaves the view and events untouched, whereas RefreshPeriod always
            // rebuilds.
            if (newPeriod == Period)
            {
                return;
            }
            Period = newPeriod;
            RefreshPeriod();
        }

        public void RefreshPeriod()
        {
            // Only Weekly aggregates the bars; any other period value shows the raw bars.
            switch (Period)
            {
                case Periods.Weekly:
                    MakeWeekly();
                    break;
                default:
                    MakeDaily();
                    break;
            }

            // Each event is invoked in its own try block, so an exception from a data-changed
            // handler is logged and the final event still fires.
            try
            {
                eh.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.WriteLine("Problem with data changed event: " + e.Message);
            }

            try
            {
                fdeh.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.WriteLine("Problem with FinalDataChangedEvent: " + e.Message);
            }
        }


        /// <summary>
        /// Also points the view back at the raw lists, which drops any weekly aggregate. Period
        /// itself keeps its value.
        /// </summary>
        public void Clear()
        {
            rClose.Clear();
            rOpen.Clear();
            rHigh.Clear();
            rLow.Clear();
            rVolume.Clear();
            rTime.Clear();
            CountSame = 0;
            vClose = rClose;
            vOpen = rOpen;
            vHigh = rHigh;
            vLow = rLow;
            vVolume = rVolume;
            vTime = rTime;
        }

        public void Add(double c, double o, double h, double l, double v, DateTime t)
        {
            // A bar with a NaN price is dropped without notice. Volume is not checked, so a NaN
            // volume is stored.
            if (double.IsNaN(c) ||
                double.IsNaN(o) ||
                double.IsNaN(h) ||
                double.IsNaN(l))
            { return; }

            rClose.Add(c);
            rOpen.Add(o);
            rHigh.Add(h);
            rLow.Add(l);
            rVolume.Add(v);
            rTime.Add(t);
            if (c == o && o == h && h == l)
            {
                CountSame++;
            }
        }

        /// <summary>
        /// The index is into the view, so in weekly mode it counts weeks rather than raw bars.
        /// </summary>
        public double Close(int index)
        {
            return vClose[index];
        }

        public double Open(int index)
        {
            return vOpen[index];
        }

        public double Low(int index)
        {
            return vLow[index];
        }

        public double High(int index)
        {
            return vHigh[index];
        }

        public double Volumn(int index)
        {
            return vVolume[index];
        }

        public DateTime Time(int index)
        {
            return vTime[index];
        }

        public bool VolumnSanityCheck()
        {
            // Make sure 10% of volume bars have some value

            double withVolume = 0;
            foreach (double v in vVolume)
            {
                if (v > 0)
                {
                    withVolume++;
                }
            }

            // Returns true when at least one view bar in ten has positive volume: 9 of 100 fails
            // and 10 of 100 passes. With no bars the ratio is NaN, the comparison is false, and
            // the method returns true.
            if (withVolume / vVolume.Count < .1) // 10 percent
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reverses the view lists in place. In daily mode these are the raw lists, so the stored
        /// data is reversed too. In weekly mode only the aggregates change, and the next refresh
        /// rebuilds them in raw order.
        /// </summary>
        public void ReverseAll()
        {
            vTime.Reverse();
            vOpen.Reverse();
            vHigh.Reverse();
            vLow.Reverse();
            vClose.Reverse();
            vVolume.Reverse();
        }

        public bool SanityCheck()
        {
            // The chained pairwise comparisons make this true exactly when all six view lists have
            // the same length.
            if (vTime.Count != vOpen.Count ||
                vOpen.Count != vHigh.Count ||
                vLow.Count != vHigh.Count ||
                vClose.Count != vLow.Count ||
                vVolume.Count != vClose.Count)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads a delimited text file with a header row and returns whatever bars it could parse.
        /// A missing file, a header without date or close, or any exception while reading gives an
        /// empty or partly filled series rather than an error.
        /// </summary>
        public static OHLC FromFile(string file)
        {
            OHLC o = new OHLC();
            int
                di = -1,
                ti = -1,
                opi = -1,
                cli = -1,
                hi = -1,
                li = -1,
                vi = -1;

            if (!File.Exists(file)) return o;

            StreamReader sr = null;
            try
            {
                // Open the file for reading.
                sr = new StreamReader(file);

                string
                    dataLine,
                    line = sr.ReadLine();

                // Parse header.
                if (line != null)
                {
                    // Header names are matched case-insensitively after splitting on comma,
                    // semicolon or tab. Max and min are taken as high and low, and when a name
                    // repeats, the last column wins.
                    string[] header = line.ToLowerInvariant().Split(new char[] { ',', ';', '\t' });

                    // Get the column indexes of the data in the file.
                    for (int j = 0; j < header.Length; j++)
                    {
                        if (header[j] == "date") di = j;
                        if (header[j] == "time") ti = j;
                        if (header[j] == "open") opi = j;
                        if (header[j] == "close") cli = j;
                        if (header[j] == "high") hi = j;
                        if (header[j] == "low") li = j;
                        if (header[j] == "max") hi = j;
                        if (header[j] == "min") li = j;
                        if (header[j] == "volume") vi = j;
                    }

                    // The throw lands in the empty catch below, so the caller just gets an empty
                    // series.
                    if (di == -1 ||
                        cli == -1)
                    {
                        throw new Exception();
                    }
                    while ((dataLine = sr.ReadLine()) != null)
                    {
                        string[] parts = dataLine.Split(new char[] { ',', ';', '\t' });
                        // Skipping short rows also keeps every column index in range.
                        if (parts.Length < header.Length) continue;
                        bool fail = false;
                        DateTime date = DateTime.Now;

                        // When there is a separate time column, the two fields are joined with a
                        // space and parsed together. Date and number parsing both use the current
                        // culture.
                        if (ti != -1)
                        {
                            if (!DateTime.TryParse(parts[di] + " " + parts[ti], out date))
                            {
                                fail = true;
                            }
                        }
                        else if (!DateTime.TryParse(parts[di], out date))
                        {
                            fail = true;
                        }

                        if (!fail)
                        {
                            // Saturday and Sunday rows are skipped even when they parse.
                            if (date.DayOfWeek == DayOfWeek.Saturday ||
                                date.DayOfWeek == DayOfWeek.Sunday)
                            {
                                fail = true;
                            }
                        }

                        if (!fail)
                        {
                            double close;
                            fail = true;
                            if (double.TryParse(parts[cli], out close))
                            {
                                fail = false;
                            }

                            if (!fail)
                            {
                                // Open, high and low default to the close when their column is
                                // absent. If the column exists but its field does not parse,
                                // TryParse sets the value to 0, and the bar is stored with 0
                                // there.
                                double
                                    op = close,
                                    high = close,
                                    lo = close,
                                    volumn = 0;

                                if (opi != -1) double.TryParse(parts[opi], out op);
                                if (hi != -1) double.TryParse(parts[hi], out high);
                                if (li != -1) double.TryParse(parts[li], out lo);
                                if (vi != -1) double.TryParse(parts[vi], out volumn);

                                o.Add(close, op, high, lo, volumn, date);
                            }
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // Runs on every path, including the swallowed exceptions.
                if (sr != null) sr.Close();
            }

            return o;
        }

        /// <summary>
        /// Builds new view lists and leaves the raw lists intact. A week's open is its first bar's
        /// open and its close is the last bar's close. Its high and low are the extremes, and its
        /// volume is the sum.
        /// </summary>
        private void MakeWeekly()
        {
            vClose = new List<double>();
            vHigh = new List<double>();
            vLow = new List<double>();
            vOpen = new List<double>();
            vVolume = new List<double>();
            vTime = new List<DateTime>();

            JulianCalendar cal = new JulianCalendar();

            for (int i = 0; i < rClose.Count; i++)
            {
                // Week numbers come from the Julian calendar with weeks starting Monday. Bars
                // merge only while they match the previous raw bar, so grouping follows raw order.
                // The vTime.Count == 0 test is true only at i = 0, which keeps rTime[i - 1] in
                // range.
                int weekNumber = cal.GetWeekOfYear(rTime[i],
                                                    CalendarWeekRule.FirstFullWeek,
                                                    DayOfWeek.Monday);
                // New week.
                if (vTime.Count == 0 ||
                    cal.GetWeekOfYear(rTime[i - 1],
                                        CalendarWeekRule.FirstFullWeek,
                                        DayOfWeek.Monday) != weekNumber)
                {
                    DateTime time = rTime[i];

                    // Convert all time to the Monday of its week.
                    if (time.DayOfWeek == DayOfWeek.Sunday)
                    {
                        time = time.AddDays(-6);
                    }
                    else
                    {
                        // Shifts the time to the Monday of its week: Wednesday has value 3 and
                        // moves by 1 - 3 = -2 days. Sunday has value 0 and would move forward,
                        // hence the separate -6.
                        time = time.AddDays(1 - (int)time.DayOfWeek);
                    }

                    vTime.Add(time);
                    vClose.Add(rClose[i]);
                    vOpen.Add(rOpen[i]);
                    vHigh.Add(rHigh[i]);
                    vLow.Add(rLow[i]);
                    vVolume.Add(rVolume[i]);
                }
                else
                {
                    vClose[vClose.Count - 1] = rClose[i];
                    vHigh[vHigh.Count - 1] = Math.Max(rHigh[i],
                                                        vHigh[vHigh.Count - 1]);
                    vLow[vLow.Count - 1] = Math.Min(rLow[i],
                                                        vLow[vLow.Count - 1]);
                    vVolume[vVolume.Count - 1] += rVolume[i];
                }
            }
        }

        private void MakeDaily()
        {
            vClose = rClose;
            vOpen = rOpen;
            vHigh = rHigh;
            vLow = rLow;
            vVolume = rVolume;
            vTime = rTime;
        }

        /// <summary>
        /// Steps a time by count bars of the current period, at one or seven calendar days per bar.
        /// Any other period value returns the input unchanged.
        /// </summary>
        public DateTime Increment(DateTime input, int count)
        {
            DateTime output = input;
            switch (Period)
            {
                case Periods.Daily:
                    output = input.AddDays(count);
                    break;
                case Periods.Weekly:
                    output = input.AddDays(count * 7);
                    break;
            }
            return output;
        }

        #region DataChangedEvent Event Handling
        public delegate void DataChangedeHandler(object sender);
        public event DataChangedeHandler DataChangedEvent
        {
            add { eh = (DataChangedeHandler)Delegate.Combine(eh, value); }
            remove { eh = (DataChangedeHandler)Delegate.Remove(eh, value); }
        }
        /// <summary>
        /// Starts as an empty delegate, so invoking it needs no null check. Removing subscribers
        /// leaves this placeholder in the list.
        /// </summary>
        private DataChangedeHandler eh = delegate { };

        public delegate void
        FinalDataChangedeHandler(object sender);
        public event FinalDataChangedeHandler FinalDataChangedEvent
        {
            add { fdeh = (FinalDataChangedeHandler)Delegate.Combine(fdeh, value); }
            remove { fdeh = (FinalDataChangedeHandler)Delegate.Remove(fdeh, value); }
        }
        private FinalDataChangedeHandler fdeh = delegate { };

        /// <summary>
        /// Counts only DataChangedEvent subscribers, minus the placeholder: two handlers give an
        /// invocation list of 3 and a result of 2.
        /// </summary>
        public int GetSubscriberCount()
        {
            int count = 0;
            if (eh != null)
            {
                count = eh.GetInvocationList().Length - 1;
            }

            return count;
        }

        #endregion
    }
}
