/*
 * Builds a zigzag overlay of alternating swing highs and lows from the asset's bars. Calculate
 * compares each bar with the highs and lows of the preceding Sensitivity bars. It then either
 * appends a turning point or moves the latest one while the same direction extends. Times and
 * prices go into the parallel X and Y lists, which the line component reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Data.IndicatorInfo;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data.Indicator
{
    public class FractalSwings : Indicator
    {
        public FractalSwings():base()
        {
            Info = new IndInfo(1, 1);
            Info.ShortName = "Fractal Swings";
            Info.FullName = "Fractal Swings";
            Info.Overlay = true;
            Info.NumParam[0] = new NumParam() { Name = "Sensitivity", Value =  2, Min = 2, Max = 100, Increment = 1 };

            // The delegates read this instance's X and Y fields when called, so they return the
            // lists made by the latest Calculate; times are turned into OLE Automation doubles for
            // the x axis.
            Info.LineComponent[0] = new ChartSellaVik.Data.IndicatorInfo.Line()
            {
                Source = new LineSource<FractalSwings, DateTime, double>(this)
                {
                    GetXArray = (y) => y.X,
                    GetXValue = (y) => y.ToOADate(),
                    GetYArray = (y) => y.Y,
                    GetYValue = (y) => y
                },
                doColor = true,
                Fill = true
            };

        }


        public List<DateTime> X;
        public List<double> Y;
        public bool last;

        public override void Calculate()
        {
            X = new List<DateTime>();
            Y = new List<double>();

            int Sensitivity = (int)Info.NumParam[0].Value;
            last = false;

            // Starting at index Sensitivity gives each bar a full look-back window; with
            // Sensitivity 2, bar 2 is first compared with bars 0 and 1.
            for (int i = Sensitivity; i < Asset.OHLC.Count; ++i)
            {
                double HH = double.MinValue;
                for (int j = i - Sensitivity; j < i; ++j)
                    HH = Math.Max(HH, High(j));

                double LL = double.MaxValue;
                for (int j = i - Sensitivity; j < i; ++j)
                    LL = Math.Min(LL, Low(j));

                // A high also counts when the last point is a low and this bar tops the high
                // recorded before that low, Y[Count-2].
                bool isSwingHigh = High(i) > HH ||
                    (last == false && Y.Count > 1 && High(i) > Y[Y.Count - 2]);
                bool isSwingLow = Low(i) < LL ||
                    (last == true && Y.Count > 1 && Low(i) < Y[Y.Count - 2]);

                // A bar that qualifies both ways keeps the direction of the last recorded point.
                if (isSwingHigh)
                    if (isSwingLow)
                    {
                        if (last == true)
                            isSwingLow = false;
                        if (last == false)
                            isSwingHigh = false;

                    }


                if (isSwingHigh)
                {
                    // A high after a low, or the very first point, is appended; a higher high
                    // after a high moves the last point instead, e.g. a recorded 10 followed by 11
                    // becomes 11 at the new bar's time.
                    if (Y.Count == 0 || last == false)
                    {
                        Y.Add(High(i));
                        X.Add(Time(i));
                    }
                    else
                        if (last == true && High(i) > Y[Y.Count - 1])
                    {
                        Y[Y.Count - 1] = High(i);
                        X[X.Count - 1] = Time(i);
                    }

                    last = true;
                }
                else
                    if (isSwingLow)
                    {
                        if (Y.Count == 0 || last == true)
                        {
                            Y.Add(Low(i));
                            X.Add(Time(i));
                        }
                        else
                            if (last == false && Low(i) < Y[Y.Count - 1])
                            {
                                Y[Y.Count - 1] = Low(i);
                                X[X.Count - 1] = Time(i);
                            }
                        last = false;
                    }

            }
        }
    }

}
