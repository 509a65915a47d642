/*
 * Computes a full stochastic oscillator from the bars in Asset.OHLC. First it finds raw %K from
 * the highest high and lowest low over Period bars. %K Smoothing then averages those raw values
 * into Ks, and %D Smoothing averages Ks into D. Calculate rebuilds all four lists and trims them
 * so that X, K, Ks and D line up index by index.
 */
using System;
using System.Collections.Generic;

namespace ChartSellaVik.Data.Indicator
{
    using Data;
    using Viz;

    [Serializable]
    public class FullStochastic: Indicator
    {
        /// <summary>
        /// Gets one entry only when D gets one, so X marks the bar time of each complete output
        /// point.
        /// </summary>
        public List<DateTime> X;
        public List<Double> K;
        public List<Double> Ks;
        public List<Double> D;

        public FullStochastic()
        {
            Info = new IndicatorInfo.IndInfo(3, 2);
            Info.ShortName = "Full Stochastic";
            Info.FullName = "Full Stochastic";
            Info.Overlay = false;
            Info.NumParam[0] = new IndicatorInfo.NumParam { Name = "Period", Value = 10, Min = 1, Max = 300, Increment = 1 };
            Info.NumParam[1] = new IndicatorInfo.NumParam { Name = "%K Smoothing", Value = 3, Min = 1, Max = 300, Increment = 1 };
            Info.NumParam[2] = new IndicatorInfo.NumParam { Name = "%D Smoothing", Value = 3, Min = 1, Max = 300, Increment = 1 };
            // Index 1 is the %D line below.
            Info.MainLineIndex = 1;
            // The line named %K plots Ks, the smoothed series, not the raw K list; times become
            // OLE automation dates for the x axis.
            Info.LineComponent[0] = new IndicatorInfo.Line()
                                           {Source = new LineSource<FullStochastic, DateTime, Double>(this) {GetXArray = y => y.X, GetXValue = y => y.ToOADate(), GetYArray = y => y.Ks, GetYValue = y => y}, doColor = true, Fill = false, Name = "%K", Color = "Red"};
            Info.LineComponent[1] = new IndicatorInfo.Line()
                                           { Source = new LineSource<FullStochastic, DateTime, Double>(this) { GetXArray = y => y.X, GetXValue = y => y.ToOADate(), GetYArray = y => y.D, GetYValue = y => y }, doColor = true, Fill = false, Name = "%D", Color = "Blue" };
        }

        public override void Calculate()
        {
            X = new List<DateTime>();
            K = new List<double>();
            Ks = new List<Double>();
            D = new List<double>();

            // Parameter values are doubles, truncated here to int.
            int N = (int) Info.NumParam[0].Value;
            int k = (int) Info.NumParam[1].Value;
            int p = (int) Info.NumParam[2].Value;

            // Starts at N-1 so every window holds N bars; with fewer than N bars the loop never
            // runs and every list stays empty.
            for (int i = N-1; i < Asset.OHLC.Count; i++)
            {
                // Extreme seeds make the first bar of the window set both bounds.
                double topN = double.MinValue;
                double bottomN = double.MaxValue;

                for (int j = i - (N-1); j <= i; j++)
                {
                    topN = Math.Max(topN, Asset.OHLC.High(j));
                    bottomN = Math.Min(bottomN, Asset.OHLC.Low(j));
                }

                // A flat window (top equals bottom) yields 50 instead of dividing by zero; e.g.
                // high 110, low 100, close 105 gives 50.
                K.Add(topN == bottomN ? 50 : (Asset.OHLC.Close(i) - bottomN) / (topN - bottomN) * 100);
                // Ks is the simple average of the latest k raw values.
                if (K.Count >= k)
                {
                    double smoothedK = 0;
                    for (int j = K.Count-k; j < K.Count; j++)
                    {
                        smoothedK += K[j];
                    }
                    smoothedK /= k;
                    Ks.Add(smoothedK);
                }
                // With N=10, k=3, p=3 the first D and X entries come at i = 9+2+2 = 13.
                if (Ks.Count >= p)
                {
                    double smoothedD = 0;
                    for (int j = Ks.Count - p; j < Ks.Count; j++)
                    {
                        smoothedD += Ks[j];
                    }
                    smoothedD /= p;
                    D.Add(smoothedD);
                    X.Add(Asset.OHLC.Time(i));
                }
            }
            // Drops the leading k+p-2 raw values and p-1 smoothed values that have no D yet, so K
            // and Ks match X in length.
            K.RemoveRange(0, K.Count - X.Count);
            Ks.RemoveRange(0, Ks.Count - X.Count);
        }
    }
}
