/*
 * Computes the Relative Strength Index of the asset's closing prices into two parallel lists: X
 * holds bar times and Y holds values from 0 to 100. The line source built in the constructor reads
 * these lists for drawing. Calculate seeds the average gain and average loss with a plain mean
 * over the first Period price changes. It then smooths both averages bar by bar and adds one point
 * per bar from index Period onward.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChartSellaVik.Data.Indicator
{
    public class RSI : Indicator
    {
        public List<DateTime> X;
        public List<Double> Y;

        /// <summary>
        /// Combines the two averages into the index. With no gain and no loss it returns a neutral
        /// 50. If avgL is zero and avgG is positive, avgG/avgL is infinite in double arithmetic, so
        /// the result is 100. If avgG is zero, the result is 0.
        /// </summary>
        private double calcRSI(double avgG, double avgL)
        {
            if (avgG == 0 && avgL == 0) return 50;
            return 100 - (100 / (1 + (avgG / avgL)));
        }
        
        public RSI() : base()
        {  
            
            Info = new ChartSellaVik.Data.IndicatorInfo.IndInfo(1, 1);
            Info.ShortName = "RSI";
            Info.FullName = "Relative Strength Index";
            Info.Overlay = false;

            Info.NumParam[0] = new ChartSellaVik.Data.IndicatorInfo.NumParam()
            {
                Name = "Period",
                Value = 10,
                Min = 1,
                Max = 300,
                Increment = 1
            };

            Info.LineComponent[0] = new ChartSellaVik.Data.IndicatorInfo.Line()
            {
                Source = new ChartSellaVik.Viz.LineSource<RSI, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.Y,
                    GetYValue = y => y
                },
                doColor = true,
                Fill = true,
                OscillateAroundZero = true
            };
        }

        public override void Calculate()
        {
            X = new List<DateTime>();
            Y = new List<Double>();

            int period = (int)(Info.NumParam[0].Value);

            // The seed uses Period changes, which needs Period+1 closes, so with too few bars both
            // lists stay empty.
            if (Asset.OHLC.Count <= period)
                return;

            double 
                avgGain = 0,
                avgLoss = 0;

            //first avg from period
            for (int i = 1; i <= period; i++)
            {
                double diff = Asset.OHLC.Close(i) - Asset.OHLC.Close(i - 1);

                // A zero change counts as a gain. It adds nothing here, but in the loop below it
                // makes the loss average decay.
                if (diff >= 0)
                {
                    avgGain += diff;
                }
                else
                {
                    avgLoss += Math.Abs(diff);
                }
            }

            avgGain /= period;
            avgLoss /= period;

            X.Add(Asset.OHLC.Time(period));
            // Example with period 2 and closes 10, 11, 10.5: the seed gain is 0.5 and the seed
            // loss is 0.25, so the ratio is 2 and the RSI is 100 - 100/3, about 66.7.
            Y.Add(calcRSI(avgGain, avgLoss));
            
            for (int i = period+1; i < Asset.OHLC.Count; i++)
            {
                double diff = Asset.OHLC.Close(i) - Asset.OHLC.Close(i - 1);

                if (diff >= 0)
                {
                    // The new change gets weight 1/period and the old average keeps
                    // (period-1)/period. The side that did not move only decays toward zero.
                    avgGain = (avgGain*(period-1) + diff)/period;
                    avgLoss = avgLoss*(period-1)/period;
                }
                else
                {
                    avgLoss = (avgLoss * (period-1) + Math.Abs(diff)) / period;
                    avgGain = avgGain * (period-1) / period;
                }

                X.Add(Asset.OHLC.Time(i));
                Y.Add(calcRSI(avgGain, avgLoss));
            }
        }
    }
}
