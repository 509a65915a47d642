/*
 * Computes the TRIX oscillator from the asset's closes: three chained exponential moving averages,
 * the one-bar fractional change of the third, and an EMA of that change as a signal line.
 * Calculate rebuilds the X, Y and Signal lists, and the two chart lines set up in the constructor
 * read those lists through their lambdas.
 */
using ChartSellaVik.Data.IndicatorInfo;
using ChartSellaVik.Viz;
using Line = ChartSellaVik.Data.IndicatorInfo.Line;
using System;
using System.Collections.Generic;

namespace ChartSellaVik.Data.Indicator
{
    public class TRIX : Indicator
    {
        /// <summary>
        /// X, Y and Signal are parallel: entry k of each belongs to bar k+2 of the asset.
        /// </summary>
        public List<DateTime> X = new List<DateTime>();
        public List<double> Y = new List<double>();
        public List<double> Signal = new List<double>();
        public TRIX()
        {
            Info = new IndicatorInfo.IndInfo(2, 2);

            Info.ShortName = "TRIX";
            Info.FullName = "TRIX";
            Info.Overlay = false;

            Info.NumParam[0] = new NumParam { Name = "Period", Value = 15, Min = 1, Max = 300, Increment = 1 };
            Info.NumParam[1] = new NumParam { Name = "Signal Period", Value = 15, Min = 1, Max = 300, Increment = 1 };

            // The lambdas read the list field through the TRIX instance when called, so they see
            // the new lists that Calculate assigns; dates become OLE Automation doubles for the X
            // axis.
            Info.LineComponent[0] = new Line { Source = new LineSource<TRIX, DateTime, double>(this) { GetXArray = y => y.X, GetXValue = y => y.ToOADate(), GetYArray = y => y.Y, GetYValue = y => y }, doColor = true, Fill = true, OscillateAroundZero = true, Name = "TRIX" };
            Info.LineComponent[1] = new Line { Source = new LineSource<TRIX, DateTime, double>(this) { GetXArray = y => y.X, GetXValue = y => y.ToOADate(), GetYArray = y => y.Signal, GetYValue = y => y }, doColor = true, Fill = true, OscillateAroundZero = true, Color = "Red", Name = "Signal" };
        }

        public override void Calculate()
        {
            // Fresh lists rather than appending, so a recalculation replaces the previous series
            // instead of extending it.
            X = new List<DateTime>();
            Y = new List<double>();
            Signal = new List<double>();
            // Parameters are stored as double; the cast truncates, so 15.9 acts as 15.
            int period = (int)Info.NumParam[0].Value;
            int signalPeriod = (int)Info.NumParam[1].Value;

            // All three EMAs start at the first close, and the signal EMA starts at zero.
            double ema1 = Close(0);
            double ema2 = Close(0);
            double ema3 = Close(0);
            double prevEma3 = Close(0);
            double signalEMA = 0;
            double trix = 0;
            for (int i = 1; i < Asset.OHLC.Count; ++i)
            {
                prevEma3 = ema3;
                // The smoothing factor is 2/(period+1). With period 15 it is 0.125, so an EMA of
                // 100 and a close of 108 give 101.
                ema1 = (Close(i) - ema1) * (2.0 / (period + 1.0)) + ema1;
                ema2 = (ema1 - ema2) * (2.0 / (period + 1.0)) + ema2;
                ema3 = (ema2 - ema3) * (2.0 / (period + 1.0)) + ema3;
                // This is a fractional change, not a percentage: 101 after 100 gives 0.01.
                trix = (ema3 - prevEma3) / prevEma3;
                signalEMA = (trix - signalEMA) * (2.0 / (signalPeriod + 1.0)) + signalEMA;
                // Bar 1 still feeds the EMAs and the signal but is not output. With N bars the
                // lists hold N-2 entries, and none when N is 2 or less.
                if (i > 1)
                {
                    X.Add(Time(i));
                    Y.Add(trix);
                    Signal.Add(signalEMA);
                }
            }
        }
    }
}
