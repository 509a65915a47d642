/*
 * Computes Aroon Up and Aroon Down over a sliding window of Period bars. For each window it counts
 * the bars since the highest high and since the lowest low, then scales each count to a score.
 * Calculate rebuilds the X, up and down lists, which the two line sources set up in the
 * constructor read for the green and red lines.
 */
using System;
using System.Collections.Generic;
using ChartSellaVik.Data.IndicatorInfo;
using ChartSellaVik.Data;
using ChartSellaVik.Viz;
using Line = ChartSellaVik.Data.IndicatorInfo.Line;

namespace ChartSellaVik.Data.Indicator
{
    public class Aroon : Indicator
    {
        public List<DateTime> X;
        public List<double> up;
        public List<double> down;
        public Aroon()
        {
            Info = new IndInfo(1, 2);
            Info.ShortName = "Aroon";
            Info.FullName = "Aroon";
            Info.Overlay = false;
            Info.NumParam[0] = new NumParam()
            {
                Name = "Period",
                Value = 25,
                Min = 2,
                Max = 300,
                Increment = 1,
            };
            Info.LineComponent[0] = new Line()
            {
                Source = new LineSource<Aroon, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),

                    GetYArray = y => y.up,
                    GetYValue = y => y
                },
                doColor = true,
                Fill = false,
                Name = "Aroon Up",
                Color = "Green"
            };
            Info.LineComponent[1] = new Line()
            {
                Source = new LineSource<Aroon, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),

                    GetYArray = y => y.down,
                    GetYValue = y => y
                },
                doColor = true,
                Fill = false,
                Name = "Aroon Down",
                Color = "Red"
            };

        }
        public override void Calculate()

        {
            X = new List<DateTime>();
            up = new List<double>();
            down = new List<double>();

            int period = (int)Info.NumParam[0].Value;

            // The first score falls on bar period-1, the first bar with a full window. The lists
            // therefore hold Count-period+1 entries, and none when the asset has fewer bars than
            // the period.
            for (int x = period - 1; x < Asset.OHLC.Count; x++)
            {
                double d_up = 0;
                double d_down = 0;
                double High = double.MinValue;
                double Low = double.MaxValue;
                for (int y = x - (period - 1); y <= x; y++)
                {
                    // Using >= lets a tie move the extreme to the later bar, so d_up ends as the
                    // number of bars after the last bar that reached the window high. The low test
                    // below works the same way with <=.
                    if (this.High(y) >= High)
                    {
                        d_up = 0;
                        High = this.High(y);
                    }
                    else
                    {
                        d_up++;
                    }

                    if (this.Low(y) <= Low)
                    {
                        d_down = 0;
                        Low = this.Low(y);
                    }
                    else
                    {
                        d_down++;
                    }

                    
                }
                // d_up is a double, so this divides in floating point. With period 25, a high on
                // the newest bar gives (25-0)/25*100 = 100, and a high on the oldest bar of the
                // window (24 bars back) gives 1/25*100 = 4.
                d_up = (period - d_up) / period * 100;
                d_down = (period - d_down) / period * 100;

                X.Add(this.Time(x));
                up.Add(d_up);
                down.Add(d_down);

            }

        }
    }
}
