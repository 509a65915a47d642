/*
 * Forecasts the next candle of a price series with online-trained NLMS predictors and exposes the
 * predicted open, high, low, close and time lists as an overlay candle series. Calculate runs
 * AutoPeriod. AutoPeriod reruns CalculateBasic for each candidate window length, keeps the period
 * with the highest Error score, then runs it once more so the lists hold that period's output.
 * Each pass rebuilds the lists, forecasts a bar from a window of earlier bars, scores it against
 * the real bar, and only then trains on that bar, so no score sees its own target. The score also
 * goes to the "Accuracy" text output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Data.AI;
using ChartSellaVik.Viz;
using ChartSellaVik.Helper;
using ChartSellaVik.Data.IndicatorInfo;

namespace ChartSellaVik.Data.Indicator
{
    /// <summary>
    /// Interval Forecaster.
    /// </summary>
    public class IntervalForecaster3 : Indicator
    {
        /// <summary>
        /// Parallel forecast series read by the candle source in the constructor, one entry per
        /// forecast bar; each calculation replaces them with new lists rather than clearing them.
        /// </summary>
        public List<double> close = new List<double>();
        public List<double> open = new List<double>();
        public List<double> high = new List<double>();
        public List<double> low = new List<double>();
        public List<DateTime> time = new List<DateTime>();

        /// <summary>
        /// Running score of a baseline that predicts each bar equals the previous one, summed with
        /// the same CalcError terms as the forecasts.
        /// </summary>
        private double rwerror;
        private double rwcount;

        /// <summary>
        /// Sum and count of CalcError terms over every scored forecast, four terms (open, high,
        /// low, close) per scored bar.
        /// </summary>
        private double ErrorSum;
        private double ErrorCount;

        private int _period = 10;
        public int Period
        {
            get
            {
                return _period;
            }
            set
            {
                // Values below 1 are ignored, so the window length stays at least 1.
                if (value >= 1)
                {
                    _period = value;
                }
            }
        }

        public double Error
        {
            get
            {
                // Mean CalcError term, where 1 means perfect and higher is better; with no scored
                // bars ErrorCount is 0 and the result is NaN.
                return ErrorSum / ErrorCount;
            }
        }
        public IntervalForecaster3()
        {
            Info = new IndInfo(1, 0);
            Info.ShortName = "Forecaster v2";
            Info.FullName = "Forecaster v2";
            Info.Overlay = true;

            Info.doThickness = false;

            // Marked non-editable; the period actually used is assigned by AutoPeriod, and this
            // parameter's Value is not read here.
            Info.NumParam[0] = new NumParam() { Name = "Period", Value = 10, Editable = false };
            // The candle source reads this instance's lists on demand, converting each DateTime to
            // an OLE automation date for X.
            Info.CandleComponent = new Candle()
            {
                ShowAsLine = false,
                ModifyShowAsLine = true,
                doColor = true,
                doFill = true,
                StrokeColor = "ForecasterStrokeColor",
                UpColor = "ForecasterUpCandleColor",
                DownColor = "ForecasterDownCandleColor",
                OutlineColor = "ForecasterOutlineColor",
                Source = new OHLCSource<IntervalForecaster3, DateTime, double, double, double, double>(this)
                {
                    GetXArray = y => y.time,
                    GetXValue = y => y.ToOADate(),
                    GetCloseArray = y => y.close,
                    GetCloseValue = y => y,
                    GetOpenArray = y => y.open,
                    GetOpenValue = y => y,
                    GetHighArray = y => y.high,
                    GetHighValue = y => y,
                    GetLowArray = y => y.low,
                    GetLowValue = y => y
                },
            };

            // Single output slot that receives the formatted score at the end of each calculation.
            Info.TextOutput = new TextOutput[]
            {
                new TextOutput()
                {
                    Display=true,
                    Name = "Accuracy",
                }
            };
        }

        private double CalcError(double actual, double pred)
        {
            // Returns one minus relative error: actual 100 with pred 98 or 102 gives 0.98, pred
            // 250 gives -0.5; a zero actual gives a non-finite term that the calculate methods'
            // guard catches.
            return 1 - Math.Abs(actual - pred) / actual;
        }

        /// <summary>
        /// Variant that flattens the last Period bars as open, high, low, close into 4 × Period
        /// inputs and predicts the raw prices of the following bar with four separate predictors.
        /// </summary>
        private void CalculateBasic2()
        {
            NLMS close = new NLMS();
            NLMS open = new NLMS();
            NLMS high = new NLMS();
            NLMS low = new NLMS();

            this.close = new List<double>();
            this.open = new List<double>();
            this.high = new List<double>();
            this.low = new List<double>();

            time = new List<DateTime>();

            ErrorSum = 0;
            ErrorCount = 0;

            rwcount = 0;
            rwerror = 0;

            TimeSpan tsum = new TimeSpan();
            double numts = 0;
            // The loop includes i == Count, a pass with no real bar that only forecasts one step
            // beyond the data.
            for (int i = Period; i <= Asset.OHLC.Count; i++)
            {
                List<double> inputs = new List<double>();
                // Example: Period 2 and i 5 use bars 3 and 4, giving 8 inputs.
                for (int j = i - Period; j < i; j++)
                {
                    inputs.Add(Open(j));
                    inputs.Add(High(j));
                    inputs.Add(Low(j));
                    inputs.Add(Close(j));
                }
                double[] arr = inputs.ToArray();


                // Calc time

                if (i < Asset.OHLC.Count)
                {
                    // Summed gaps give the average bar spacing used to place the final, future
                    // bar.
                    tsum += Time(i) - Time(i - 1);
                    numts += 1;
                    this.time.Add(Time(i));
                }
                else
                {
                    // If no gap was summed (Period equals Count), this is 0/0 = NaN, which
                    // AddMilliseconds treats as zero.
                    double m = tsum.TotalMilliseconds / numts;
                    this.time.Add(AddMilliseconds(Time(Asset.OHLC.Count - 1), m));
                }

                this.open.Add(
                                    open.Evaluate(arr)
                            );
                this.high.Add(
                                    high.Evaluate(arr)
                                );
                this.low.Add(
                                    low.Evaluate(arr)
                                );
                this.close.Add(
                                    close.Evaluate(arr)
                                );

                // Testing and training section


                #region Insert resistance and support backstop
                this.high[this.high.Count - 1] = Math.Max(this.high.Last(), Math.Max(this.close.Last(), Math.Max(this.open.Last(), this.low.Last())));
                // Like the high clamp just before, this makes low the minimum of the four forecast
                // prices so the drawn candle is well formed.
                this.low[this.low.Count - 1] = Math.Min(this.high.Last(), Math.Min(this.close.Last(), Math.Min(this.open.Last(), this.low.Last())));
                #endregion
                if (i < Asset.OHLC.Count)
                {
                    // Scoring happens before the Train calls below, so each forecast is judged on
                    // data the predictors had not yet learned.
                    ErrorSum += CalcError(Close(i), this.close.Last());
                    ErrorSum += CalcError(High(i), this.high.Last());
                    ErrorSum += CalcError(Low(i), this.low.Last());
                    ErrorSum += CalcError(Open(i), this.open.Last());
                    ErrorCount += 4;

                    rwerror += CalcError(Close(i), Asset.OHLC.Close(i - 1));
                    rwerror += CalcError(High(i), Asset.OHLC.High(i - 1));
                    rwerror += CalcError(Low(i), Asset.OHLC.Low(i - 1));
                    rwerror += CalcError(Open(i), Asset.OHLC.Open(i - 1));
                    rwcount += 4;

                    // Train
                    close.Train(arr, Close(i));
                    // All four predictors train on the same input vector, each toward its own
                    // actual price.
                    high.Train(arr, High(i));
                    low.Train(arr, Low(i));
                    open.Train(arr, Open(i));
                }
            }
            // An implausible or non-finite score empties the series so nothing is drawn; the text
            // output is still written below.
            if (Math.Abs(Error) > 1000 || double.IsNaN(Error) || double.IsInfinity(Error))
            {
                this.close = new List<double>();
                this.open = new List<double>();
                this.high = new List<double>();
                this.low = new List<double>();

                time = new List<DateTime>();
            }
            // The "0.#%" format multiplies by 100 with one optional decimal: 0.9734 becomes
            // "97.3%".
            Info.TextOutput[0].Value = string.Format("{0:0.#%}", ErrorSum / ErrorCount);
        }

        /// <summary>
        /// Predicts a normalised candle: midpoint (H+L)/2, half-range (H-L)/2, and where open and
        /// close sit in the range as a 0–1 fraction, each with its own predictor over a sliding
        /// window of Period values. The window ending at bar i forecasts bar i+1.
        /// </summary>
        private void CalculateBasic()
        {
            NLMS meanPredictor = new NLMS();
            NLMS rangePredictor = new NLMS();
            NLMS open = new NLMS();
            NLMS close = new NLMS();

            this.close = new List<double>();
            this.open = new List<double>();
            this.high = new List<double>();
            this.low = new List<double>();

            time = new List<DateTime>();

            ErrorSum = 0;
            ErrorCount = 0;

            rwcount = 0;
            rwerror = 0;

            // Holds the first Period elements
            List<double> meaninputs = new List<double>();
            List<double> rangeinputs = new List<double>();
            List<double> openinputs = new List<double>();
            List<double> closeinputs = new List<double>();

            double temp;
            // Starts at the last real bar's time and is advanced only when forecasting past the
            // data.
            DateTime lasttime = Time(Asset.OHLC.Count - 1);
            for (int i = 0; i < Asset.OHLC.Count; i++)
            {
                // Initialize the inputs
                meaninputs.Add((High(i) + Low(i)) / 2);
                rangeinputs.Add((High(i) - Low(i)) / 2);
                // Example: H 110, L 100, O 104 gives 0.4; a flat bar (H equal to L) gives NaN or
                // infinity, stored as 0.
                temp = (Open(i) - Low(i)) / (High(i) - Low(i));
                openinputs.Add(MyMath.IsFinite(temp) ? temp : 0);
                temp = (Close(i) - Low(i)) / (High(i) - Low(i));
                closeinputs.Add(MyMath.IsFinite(temp) ? temp : 0);

                // Dequeue
                if (meaninputs.Count > Period)
                {
                    // Keeps each window at exactly Period entries by dropping the oldest.
                    meaninputs.RemoveAt(0);
                    rangeinputs.RemoveAt(0);
                    openinputs.RemoveAt(0);
                    closeinputs.RemoveAt(0);
                }

                // Windows are full from i = Period - 1, so training begins there.
                if (meaninputs.Count >= Period)
                {
                    double[] meinp = meaninputs.ToArray();
                    double[] rainp = rangeinputs.ToArray();
                    double[] opinp = openinputs.ToArray();
                    double[] clinp = closeinputs.ToArray();

                    // Forecasting starts only at i = Period + 1. Example: Period 3 trains at i 2
                    // and 3, then first forecasts bar 5 at i 4.
                    if (i > Period)
                    {
                        // The time entry is the target bar's time; at the last bar, one future
                        // time is made by stepping the interval and moving weekend dates to Monday
                        // unless the exchange is "forex".
                        if (i < Asset.OHLC.Count - 1)
                        {
                            time.Add(Time(i + 1));
                        }
                        else
                        {
                            lasttime = Asset.OHLC.Increment(lasttime, 1);
                            if (Asset.Exchange.ToLower() != "forex")
                            {
                                if (lasttime.DayOfWeek == DayOfWeek.Saturday)
                                {
                                    lasttime = lasttime.AddDays(2);
                                }
                                if (lasttime.DayOfWeek == DayOfWeek.Sunday)
                                {
                                    lasttime = lasttime.AddDays(1);
                                }
                            }
                            time.Add(lasttime);
                        }

                        // Eval the inputs and add the last to them
                        double me = meanPredictor.Evaluate(meinp);
                        double ra = rangePredictor.Evaluate(rainp);
                        open.Evaluate(opinp);
                        double cl = close.Evaluate(clinp);

                        // The forecast open is the current bar's close.
                        this.open.Add(Close(i));

                        // Places close within the predicted range: me 105, ra 5, cl 0.6 gives 100
                        // + 10 × 0.6 = 106; cl 1.4 is capped at 110; cl ≤ 0 gives the low, 100.
                        double closepred = cl > 0 ? ra * 2 * Math.Min(cl, 1) + (me - ra) : me - ra;
                        this.close.Add(closepred);

                        // High and low are widened so they always contain the forecast open and
                        // close.
                        this.high.Add(Math.Max(me + ra, Math.Max(this.open.Last(), this.close.Last())));
                        this.low.Add(Math.Min(me - ra, Math.Min(this.open.Last(), this.close.Last())));



                        #region Testing section
                        // Only bars with a real next bar are scored, so the final future forecast
                        // adds nothing to Error.
                        if (i < Asset.OHLC.Count - 1)
                        {
                            ErrorSum += CalcError(Close(i + 1), this.close.Last());
                            ErrorSum += CalcError(High(i + 1), this.high.Last());
                            ErrorSum += CalcError(Low(i + 1), this.low.Last());
                            ErrorSum += CalcError(Open(i + 1), this.open.Last());
                            ErrorCount += 4;

                            rwerror += CalcError(Close(i + 1), Close(i));
                            rwerror += CalcError(High(i + 1), High(i));
                            rwerror += CalcError(Low(i + 1), Low(i));
                            rwerror += CalcError(Open(i + 1), Open(i));
                            rwcount += 4;

                        }
                        #endregion
                    }

                    // Training targets are the next bar's normalised values, computed the same way
                    // as the inputs, including the flat-bar fallback to 0.
                    if (i < Asset.OHLC.Count - 1)
                    {


                        // Train those bastards
                        meanPredictor.Train(meinp, ((High(i + 1) + Low(i + 1)) / 2));
                        rangePredictor.Train(rainp, ((High(i + 1) - Low(i + 1)) / 2));
                        temp = (Open(i + 1) - Low(i + 1)) / (High(i + 1) - Low(i + 1));
                        open.Train(opinp, MyMath.IsFinite(temp) ? temp : 0);
                        temp = (Close(i + 1) - Low(i + 1)) / (High(i + 1) - Low(i + 1));
                        close.Train(clinp, MyMath.IsFinite(temp) ? temp : 0);
                    }
                }
            }
            // Same guard as in CalculateBasic2: a score above 1000 in magnitude or non-finite
            // clears the series.
            if (Math.Abs(Error) > 1000 || double.IsNaN(Error) || double.IsInfinity(Error))
            {
                this.close = new List<double>();
                this.open = new List<double>();
                this.high = new List<double>();
                this.low = new List<double>();

                time = new List<DateTime>();
            }


            Info.TextOutput[0].Value = string.Format("{0:0.#%}", ErrorSum / ErrorCount);

            // Debug output of the period, the score and summary statistics of the mean predictor's
            // weights.
            Debug.WriteLine(Period + " " + Error);
            Debug.WriteLine(meanPredictor.w.Min() + " " + meanPredictor.w.Average() + " " + meanPredictor.w.Max() + " " + meanPredictor.w.Last());
        }
        /// <summary>
        /// Adds days and pushes a weekend result to the next Monday: Friday plus 1 lands on
        /// Saturday and becomes Monday.
        /// </summary>
        private DateTime AddDays(DateTime start, int days)
        {
            DateTime temp = start.AddDays(days);
            if (temp.DayOfWeek == DayOfWeek.Saturday)
            {
                temp = temp.AddDays(2);
            }
            if (temp.DayOfWeek == DayOfWeek.Sunday)
            {
                temp = temp.AddDays(1);
            }
            return temp;
        }
        /// <summary>
        /// NaN is treated as no offset; a weekend result moves to Monday by whole days, keeping the
        /// time of day.
        /// </summary>
        private DateTime AddMilliseconds(DateTime start, double milli)
        {
            if (double.IsNaN(milli))
            {
                milli = 0;
            }
            DateTime temp = start.AddMilliseconds(milli);
            if (temp.DayOfWeek == DayOfWeek.Saturday)
            {
                temp = temp.AddDays(2);
            }
            if (temp.DayOfWeek == DayOfWeek.Sunday)
            {
                temp = temp.AddDays(1);
            }
            return temp;
        }
        public override void Calculate()
        {
            AutoPeriod();
        }
        /// <summary>
        /// Candidates are tried in ascending order until one reaches Count / 2 (integer division).
        /// Count 25 tries 1, 2, 3, 5 and 10; Count below 4 tries none and keeps period 1.
        /// </summary>
        public void AutoPeriod()
        {
            int[] periodranges = new int[] { 1, 2, 3, 5, 10, 15, 20, 40, 50, 60, 80, 100 };
            double bestperror = double.MinValue;
            int bestp = 1;
            for (int i = 0; i < periodranges.Length; i++)
            {
                int temp = periodranges[i];
                if (temp >= Asset.OHLC.Count / 2)
                {
                    break;
                }
                Period = temp;
                CalculateBasic();
                // A NaN score compares false and is never chosen; the best is stored rounded, so a
                // later period must beat the rounded value.
                if (Error > bestperror)
                {
                    bestperror = Math.Round(Error, 4);
                    bestp = Period;
                }
            }


            // The final run leaves the lists and text output holding the chosen period's results.
            Period = bestp;
            CalculateBasic();

            Debug.WriteLine("Period: " + bestp + " Error: " + bestperror);
        }
    }
}
