using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Data.IndicatorInfo;
using ChartSellaVik.Viz;
using System.Windows;

namespace ChartSellaVik.Data.Indicator
{
    /// <summary>
    /// Forecasts the next candle from the Heikin-Ashi series and picks the period with the best
    /// accuracy score. One extra candle extends past the last bar.
    /// </summary>
    public class IntervalForecaster : Indicator
    {
        HeikinAshi ha;
        public List<double> Close = new List<double>();
        public List<double> Open = new List<double>();
        public List<double> High = new List<double>();
        public List<double> Low = new List<double>();
        public List<DateTime> Time = new List<DateTime>();
        /// <summary>
        /// rwerror and rwcount score a forecast that simply repeats the previous bar. ErrorSum and
        /// ErrorCount score this forecaster.
        /// </summary>
        double rwerror;
        double rwcount;
        double ErrorSum;
        double ErrorCount;
        public IntervalForecaster()
        {
            Info = new IndInfo(1, 0);
            Info.ShortName = "Forecaster";
            Info.FullName = "Forecaster";
            Info.Overlay = true;
            Info.doThickness = false;
            // Not editable because Calculate overwrites it with the best period found.
            Info.NumParam[0] = new NumParam() { Name = "Period", Value = 10, Editable = false };

            Info.CandleComponent = new IndicatorInfo.Candle
            {
                Source = new OHLCSource<IntervalForecaster, DateTime, double, double, double, double>(this)
                {
                    GetXArray = y => y.Time,
                    GetXValue = y => y.ToOADate(),
                    GetCloseArray = y => y.Close,
                    GetCloseValue = y => y,
                    GetOpenArray = y => y.Open,
                    GetOpenValue = y => y,
                    GetHighArray = y => y.High,
                    GetHighValue = y => y,
                    GetLowArray = y => y.Low,
                    GetLowValue = y => y,
                },
                StrokeColor = "ForecasterStrokeColor",
                UpColor = "ForecasterUpCandleColor",
                DownColor = "ForecasterDownCandleColor",
                OutlineColor = "ForecasterOutlineColor",
                ShowAsLine = false,
                ModifyShowAsLine = true,
                doColor = true,
                doFill = true
            };
            Info.TextOutput = new TextOutput[]
            {
                new TextOutput() { Display = true, Name = "Accuracy" }
            };
        }

        /// <summary>
        /// Relative accuracy: 1 is exact, and the score goes negative when the miss exceeds the
        /// actual value. Example: actual 100, predicted 95 gives 0.95. An actual of 0 gives
        /// infinity or NaN.
        /// </summary>
        private double CalcError(double actual, double pred)
        {
            return 1 - Math.Abs(actual - pred) / actual;
        }

        /// <summary>
        /// Same projection as CalculateBasic, but on the raw bars. Each forecast repeats the step
        /// taken one period earlier: x[i-1] + (x[i-P] - x[i-1-P]). Example: P 10, i 20 gives x19 +
        /// x10 - x9.
        /// </summary>
        private void CalculateBasic2()
        {
            int Period = (int)Info.NumParam[0].Value;

            Close = new List<double>();
            Open = new List<double>();
            High = new List<double>();
            Low = new List<double>();
            Time = new List<DateTime>();

            ErrorSum = 0;
            ErrorCount = 0;
            rwcount = 0;
            rwerror = 0;

            TimeSpan totalTimeSpan = new TimeSpan();
            double cT = 0;

            // i runs up to Count inclusive. The last pass forecasts the bar after the final one,
            // so it has nothing to score and its time is extrapolated.
            for (int i = Period + 1; i <= Asset.OHLC.Count; i++)
            {
                if (i > 0 && i < Asset.OHLC.Count)
                {
                    // Accumulates the bar spacing used to place the extra candle.
                    totalTimeSpan = totalTimeSpan + (Asset.OHLC.Time(i) - Asset.OHLC.Time(i - 1));
                    cT++;
                }
                Close.Add(
                        Asset.OHLC.Close(i - 1) -       //c-1
                        Asset.OHLC.Close(i - 1 - Period) +
                        Asset.OHLC.Close(i - Period)
                    );
                Open.Add(
                        Asset.OHLC.Open(i - 1) -       //c-1
                        Asset.OHLC.Open(i - 1 - Period) +
                        Asset.OHLC.Open(i - Period)
                    );
                High.Add(
                        Asset.OHLC.High(i - 1) -       //c-1
                        Asset.OHLC.High(i - 1 - Period) +
                        Asset.OHLC.High(i - Period)
                    );
                Low.Add(
                        Asset.OHLC.Low(i - 1) -       //c-1
                        Asset.OHLC.Low(i - 1 - Period) +
                        Asset.OHLC.Low(i - Period)
                    );

                // The four prices are extrapolated independently, so high and low are widened to
                // bound the other three.
                High[High.Count - 1] = Math.Max(High.Last(), Math.Max(Close.Last(), Math.Max(Open.Last(), Low.Last())));
                Low[Low.Count - 1] = Math.Min(High.Last(), Math.Min(Close.Last(), Math.Min(Open.Last(), Low.Last())));

                if (i < Asset.OHLC.Count)
                {
                    ErrorSum += CalcError(Asset.OHLC.Close(i), Close.Last());
                    ErrorSum += CalcError(Asset.OHLC.High(i), High.Last());
                    ErrorSum += CalcError(Asset.OHLC.Low(i), Low.Last());
                    ErrorSum += CalcError(Asset.OHLC.Open(i), Open.Last());
                    ErrorCount += 4;

                    rwerror += CalcError(Asset.OHLC.Close(i), Asset.OHLC.Close(i - 1));
                    rwerror += CalcError(Asset.OHLC.High(i), Asset.OHLC.High(i - 1));
                    rwerror += CalcError(Asset.OHLC.Low(i), Asset.OHLC.Low(i - 1));
                    rwerror += CalcError(Asset.OHLC.Open(i), Asset.OHLC.Open(i - 1));
                    rwcount += 4;
                    Time.Add(Asset.OHLC.Time(i));
                }
                else
                {
                    // With no intervals counted this is 0/0, which is NaN; AddMilliseconds treats
                    // NaN as 0.
                    double AverageMilliseconds = totalTimeSpan.TotalMilliseconds / cT;
                    Time.Add(AddMilliseconds(Asset.OHLC.Time(Asset.OHLC.Count - 1), AverageMilliseconds));
                }

            }
        }

        private void CalculateBasic()
        {
            int Period = (int)Info.NumParam[0].Value;

            Close = new List<double>();
            Open = new List<double>();
            High = new List<double>();
            Low = new List<double>();
            Time = new List<DateTime>();

            ErrorSum = 0;
            ErrorCount = 0;
            rwcount = 0;
            rwerror = 0;

            TimeSpan totalTimeSpan = new TimeSpan();
            double cT = 0;

            // The Heikin-Ashi series is reused across the period search. It is rebuilt only when
            // missing or when its length no longer matches Count-1.
            if (ha == null || ha.xOpen.Count != Asset.OHLC.Count - 1)
            {
                ha = new HeikinAshi();
                ha.Load(Asset);
                ha.Calculate();
            }

            // ha index i is real bar i+1, because the Heikin-Ashi series starts at bar 1.
            for (int i = Period + 1; i <= ha.xClose.Count; i++)
            {
                if (i > 0 && i < ha.xClose.Count)
                {
                    totalTimeSpan = totalTimeSpan + (ha.xTime[i] - ha.xTime[i - 1]);
                    cT++;
                }
                Close.Add(
                        ha.xClose[i - 1] -       //c-1
                        ha.xClose[i - 1 - Period] +
                        ha.xClose[i - Period]
                    );
                Open.Add(
                        ha.xOpen[i - 1] -       //c-1
                        ha.xOpen[i - 1 - Period] +
                        ha.xOpen[i - Period]
                    );
                High.Add(
                        ha.xHigh[i - 1] -       //c-1
                        ha.xHigh[i - 1 - Period] +
                        ha.xHigh[i - Period]
                    );
                Low.Add(
                        ha.xLow[i - 1] -       //c-1
                        ha.xLow[i - 1 - Period] +
                        ha.xLow[i - Period]
                    );

                High[High.Count - 1] = Math.Max(High.Last(), Math.Max(Close.Last(), Math.Max(Open.Last(), Low.Last())));
                Low[Low.Count - 1] = Math.Min(High.Last(), Math.Min(Close.Last(), Math.Min(Open.Last(), Low.Last())));

                // Only forecasts that have a following Heikin-Ashi candle are scored.
                if (i < ha.xClose.Count)
                {
                    ErrorSum += CalcError(ha.xClose[i], Close.Last());
                    ErrorSum += CalcError(ha.xHigh[i], High.Last());
                    ErrorSum += CalcError(ha.xLow[i], Low.Last());
                    ErrorSum += CalcError(ha.xOpen[i], Open.Last());
                    ErrorCount += 4;

                    rwerror += CalcError(ha.xClose[i], Asset.OHLC.Close(i - 1));
                    rwerror += CalcError(ha.xHigh[i], Asset.OHLC.High(i - 1));
                    rwerror += CalcError(ha.xLow[i], Asset.OHLC.Low(i - 1));
                    rwerror += CalcError(ha.xOpen[i], Asset.OHLC.Open(i - 1));
                    rwcount += 4;
                    Time.Add(ha.xTime[i]);
                }
                else
                {
                    double AverageMilliseconds = totalTimeSpan.TotalMilliseconds / cT;
                    Time.Add(AddMilliseconds(ha.xTime[ha.xTime.Count-1], AverageMilliseconds));
                }

            }
            // The percent format multiplies by 100, so 0.9734 shows as 97.3%.
            Info.TextOutput[0].Value = string.Format("{0:0.#%}", ErrorSum / ErrorCount);
        }

        /// <summary>
        /// A Saturday result moves to Monday (+2) and a Sunday result to Monday (+1). After the
        /// Saturday move the Sunday test no longer matches.
        /// </summary>
        private DateTime AddDays(DateTime start, int days)
        {
            DateTime E = start.AddDays(days);
            if (E.DayOfWeek == System.DayOfWeek.Saturday)
            {
                E = E.AddDays(2);
            }
            if (E.DayOfWeek == System.DayOfWeek.Sunday)
            {
                E = E.AddDays(1);
            }

            return E;
        }

        /// <summary>
        /// A NaN offset becomes 0, so the extra candle then sits at the last bar's time, moved off
        /// a weekend.
        /// </summary>
        private DateTime AddMilliseconds(DateTime start, double milli)
        {
            if (double.IsNaN(milli))
                milli = 0;
            DateTime E = start.AddMilliseconds(milli);
            if (E.DayOfWeek == System.DayOfWeek.Saturday)
            {
                E = E.AddDays(2);
            }
            if (E.DayOfWeek == System.DayOfWeek.Sunday)
            {
                E = E.AddDays(1);
            }

            return E;
        }

        /// <summary>
        /// Tries every period up to min(300, Count/2) and keeps the highest mean score. Strict &gt;
        /// keeps the smaller period on ties, and a NaN score never wins. Then it reruns with the
        /// winner so the series and text match it.
        /// </summary>
        public override void Calculate()
        {
            double BestErr = double.MinValue;
            int BestPeriod = 1;
            // With fewer than 2 bars the loop does not run and BestPeriod stays 1.
            for(int p=1;p<=Math.Min(300,Asset.OHLC.Count/2);p++)
            {
                Info.NumParam[0].Value = p;
                CalculateBasic();
                double Err = ErrorSum / ErrorCount;
                if (Err > BestErr)
                {
                    BestErr = Err;
                    BestPeriod = p;
                }
            }
            Info.NumParam[0].Value = BestPeriod;
            CalculateBasic();
        }
    }

    public class ATR : Indicator
    {
        public List<DateTime> X;
        public List<double> Y;

        public ATR()
        {
            Info = new IndInfo(1, 1);
            Info.ShortName = "ATR";
            Info.FullName = "Averge True Range";
            Info.Overlay = false;
            Info.NumParam[0] = new NumParam() { Name = "Period", Value = 10, Min = 1, Max = 300, Increment = 1 };
            
            Info.LineComponent[0] = new IndicatorInfo.Line
            {
                Source = new LineSource<ATR, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.Y,
                    GetYValue = y => y,
                },
                doColor = true,
                Fill = true,
                OscillateAroundZero = false
            };
        }

        /// <summary>
        /// Average true range with Wilder smoothing.
        /// </summary>
        public override void Calculate()
        {
            X = new List<DateTime>();
            Y = new List<double>();
            int Period = (int)Info.NumParam[0].Value;

            // Fewer bars than Period leaves both series empty.
            if (Asset.OHLC.Count < Period) return;

            double prev_atr = 0;
            // Bar 0 has no previous close, so its true range is just high minus low.
            prev_atr += High(0) - Asset.OHLC.Low(0);
            for (int i=1;i<Period;i++)
            {
                // True range is the largest of high-low, |high - previous close| and |low -
                // previous close|.
                double TR = High(i) - Low(i);
                TR = Math.Max(TR, Math.Abs(High(i) - Close(i - 1)));
                TR = Math.Max(TR, Math.Abs(Low(i) - Close(i - 1)));
                prev_atr += TR;
            }
            // The seed is the simple mean of the first Period ranges, plotted at bar Period-1.
            prev_atr = prev_atr / Period;
            X.Add(Time(Period - 1));
            Y.Add(prev_atr);

            for (int c = Period; c < Asset.OHLC.Count; c++)
            {
                double TR = High(c) - Low(c);
                TR = Math.Max(TR, Math.Abs(High(c) - Close(c - 1)));
                TR = Math.Max(TR, Math.Abs(Low(c) - Close(c - 1)));
                // Example: Period 10, previous 2, TR 3 gives (18 + 3) / 10 = 2.1.
                prev_atr = (prev_atr * (Period - 1) + TR) / Period;
                X.Add(Time(c));
                Y.Add(prev_atr);
            }
        }
    }
}
