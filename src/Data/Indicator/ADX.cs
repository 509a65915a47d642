/*
 * Computes a directional movement indicator over the asset's bars and exposes three of its series
 * as chart lines. The constructor declares two numeric parameters and binds each line to one
 * result list through a LineSource whose lambdas read the fields when drawn. Calculate must
 * therefore run before the lines are rendered, and each run replaces every list. It walks the bars
 * from index 1 and builds true range, directional movement, DI+ and DI-, DX and the ADX, smoothing
 * each series recursively from its own previous value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChartSellaVik.Data.Indicator
{
    public class ADX : Indicator
    {
        public List<DateTime> X;
        /// <summary>
        /// Calculate fills these lists bar by bar from index 1, aligned with X; dx_y and tr_y hold
        /// intermediate values and are not bound to any line.
        /// </summary>
        public List<double> adx_y, dx_y, dmipos_y, dmineg_y, dipos_y, dineg_y, tr_y;

        public ADX()
        {
            Info = new IndicatorInfo.IndInfo(2, 3);

            Info.ShortName = "ADX";
            Info.FullName = "Average Directional Index";
            Info.Overlay = false;

            Info.NumParam[0] = new IndicatorInfo.NumParam()
            {
                Name = "Period",
                Value = 10,
                Min = 1,
                Max = 300,
                Increment = 1
            };

            Info.NumParam[1] = new IndicatorInfo.NumParam()
            {
                Name = "Smoothing",
                Value = 10,
                Min = 1,
                Max = 300,
                Increment = 1
            };

            // Index 2 is the ADX Line entry set up below.
            Info.MainLineIndex = 2;

            // Each line takes its X values from bar times converted to OLE Automation dates and
            // its Y values as stored.
            Info.LineComponent[0] = new IndicatorInfo.Line()
            {
                Source = new Viz.LineSource<ADX, DateTime, double>(this)
                {
                    GetXArray = (Y) => Y.X,
                    GetXValue = (y) => y.ToOADate(),
                    GetYArray = (Y) => Y.dineg_y,
                    GetYValue = (y) => y
                },
                doColor = true,
                Fill = false,
                Name = "DI-",
                Color = "Red"
            };

            Info.LineComponent[1] = new IndicatorInfo.Line()
            {
                Source = new Viz.LineSource<ADX, DateTime, double>(this)
                {
                    GetXArray = (Y) => Y.X,
                    GetXValue = (y) => y.ToOADate(),
                    GetYArray = (Y) => Y.dipos_y,
                    GetYValue = (y) => y
                },
                doColor = true,
                Fill = false,
                Name = "DI+",
                Color = "Green"
            };

            Info.LineComponent[2] = new IndicatorInfo.Line()
            {
                Source = new Viz.LineSource<ADX, DateTime, double>(this)
                {
                    GetXArray = (Y) => Y.X,
                    GetXValue = (y) => y.ToOADate(),
                    GetYArray = (Y) => Y.adx_y,
                    GetYValue = (y) => y
                },
                doColor = true,
                Fill = false,
                Name = "ADX Line",
                Color = "Color1"
            };
        }

        public override void Calculate()
        {
            // A value of 1 makes every smoothed series below equal its raw value, since the
            // previous value is weighted by length - 1 = 0.
            double length = Info.NumParam[0].Value;
            double smoothing = Info.NumParam[1].Value;

            X = new List<DateTime>();
            adx_y = new List<double>();
            dx_y = new List<double>();
            dmipos_y = new List<double>();
            dmineg_y = new List<double>();
            dipos_y = new List<double>();
            dineg_y = new List<double>();
            tr_y = new List<double>();

            // Starts at 1 because true range and directional movement compare each bar with the
            // previous one, so fewer than two bars leaves every list empty.
            for (int i = 1; i < Asset.OHLC.Count; i++)
            {
                // True range is the largest of the bar's range and its gaps from the previous
                // close; e.g. high 12, low 10 and previous close 9 give max(2, 3, 1) = 3.
                double TR = 0d;
                TR = Math.Max(TR, Math.Abs(High(i) - Low(i)));
                TR = Math.Max(TR, Math.Abs(High(i) - Close(i - 1)));
                TR = Math.Max(TR, Math.Abs(Close(i - 1) - Low(i)));

                // The first value seeds the average and later ones use (new + previous * (length -
                // 1)) / length; e.g. length 10, previous 2.0 and new 3.0 give 2.1.
                if (i == 1)
                    tr_y.Add(TR);
                else
                    tr_y.Add((TR + (tr_y.Last()) * (length - 1)) / length);

                // Only the larger of the two moves counts as directional movement; e.g. upMove 1.5
                // and downMove 0.5 give DM+ 1.5 and DM- 0.
                double upMove = High(i) - High(i - 1);
                double downMove = Low(i - 1) - Low(i);

                // DMI+ & DMI-
                if (upMove < 0 && downMove < 0 || upMove == downMove)
                {
                    // && binds tighter than ||, so this branch covers both moves being negative,
                    // or the two being equal.
                    dmipos_y.Add(0);
                    dmineg_y.Add(0);
                }
                else if (upMove > downMove)
                {
                    dmipos_y.Add(upMove);
                    dmineg_y.Add(0);
                }
                else if (upMove < downMove)
                {
                    dmipos_y.Add(0);
                    dmineg_y.Add(downMove);
                }

                //smoooth dmi+/-
                if (i > 1)
                {
                    // The raw value just added is overwritten with its smoothed form, so the
                    // previous entry is already smoothed and the series is a recursive average
                    // like tr_y.
                    dmipos_y[dmipos_y.Count - 1] = (dmipos_y[dmipos_y.Count - 2] * (length - 1) + dmipos_y[dmipos_y.Count - 1]) / length;
                    dmineg_y[dmineg_y.Count - 1] = (dmineg_y[dmineg_y.Count - 2] * (length - 1) + dmineg_y[dmineg_y.Count - 1]) / length;
                }

                // DI+ & DI-
                dipos_y.Add(100 * dmipos_y.Last() / tr_y.Last());
                // Each directional indicator is smoothed movement as a percentage of smoothed true
                // range.
                dineg_y.Add(100 * dmineg_y.Last() / tr_y.Last());

                // When both DI values are 0 this is 0/0, which gives NaN.
                double dx = 100 * Math.Abs(dipos_y.Last() - dineg_y.Last()) / (dipos_y.Last() + dineg_y.Last());

                dx_y.Add(dx);

                // A NaN DX is still kept in dx_y, but the ADX for that bar is set to 0 and the
                // next bar smooths on from that 0.
                if (!double.IsNaN(dx_y.Last()))
                {
                    // The first bar seeds the ADX with DX; later bars use the same recursive
                    // average, weighted by the smoothing parameter instead of the period.
                    if (i == 1)
                        adx_y.Add(dx_y.Last());
                    else
                        adx_y.Add((adx_y.Last() * (smoothing - 1) + dx_y.Last()) / smoothing);
                }
                else
                    adx_y.Add(0);

                X.Add(Time(i));
            }
        }
    }
}
