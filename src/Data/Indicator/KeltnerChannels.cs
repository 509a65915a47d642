/*
 * Builds a Keltner channel over Asset.OHLC. The centre line is an EMA of closes, and the bands sit
 * at the EMA plus or minus Width times an average true range. Both are seeded at bar k-1, where k
 * is the larger of the two periods. The EMA is seeded with that bar's close, and the range average
 * with the simple mean of the n true ranges ending there. After that, each bar updates both values
 * recursively. X, ema, high and low stay aligned, one entry per bar from k-1 on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChartSellaVik.Data.Indicator
{
    [Serializable]
    public class KeltnerChannels : Indicator
    {
        public List<DateTime> X;
        public List<double> ema;
        public List<double> high, low;

        public KeltnerChannels()
        {
            Info = new IndicatorInfo.IndInfo(3, 3);
            Info.ShortName = "KC";
            Info.FullName = "Keltner Channel";
            Info.Overlay = true;
            Info.NumParam[0] = new IndicatorInfo.NumParam { Name = "EMA Period", Value = 10, Min = 1, Max = 300, Increment = 1 };
            Info.NumParam[1] = new IndicatorInfo.NumParam { Name = "Width", Value = 2, Min = 1, Max = 5, Increment = 0.1 };
            Info.NumParam[2] = new IndicatorInfo.NumParam { Name = "ATR Period", Value = 10, Min = 1, Max = 300, Increment = 1 };
            // Index 2 is the EMA centre line; both bands set ColorBindIndex to this same index.
            Info.MainLineIndex = 2;
            Info.LineComponent[0] = new IndicatorInfo.Line() { Source = new Viz.LineSource<KeltnerChannels, DateTime, double>(this) { GetXArray = y => y.X, GetXValue = y => y.ToOADate(), GetYArray = y => y.high, GetYValue = y => y }, doColor = false, Fill = false, ColorBindIndex = 2, Name = "KC High Band", Color = "Color1" };
            Info.LineComponent[1] = new IndicatorInfo.Line() { Source = new Viz.LineSource<KeltnerChannels, DateTime, double>(this) { GetXArray = y => y.X, GetXValue = y => y.ToOADate(), GetYArray = y => y.low, GetYValue = y => y }, doColor = false, ColorBindIndex = 2, Fill = false, Name = "KC Low Band", Color = "Color1" };
            Info.LineComponent[2] = new IndicatorInfo.Line() { Source = new Viz.LineSource<KeltnerChannels, DateTime, double>(this) { GetXArray = y => y.X, GetXValue = y => y.ToOADate(), GetYArray = y => y.ema, GetYValue = y => y }, doColor = true, Fill = false, Name = "KC", Color = "Color1" };
            Info.AreaSingleColorComponent = new IndicatorInfo.AreaSingleColor[1];
            Info.AreaSingleColorComponent[0] = new IndicatorInfo.AreaSingleColor() { HighIndex = 0, LowIndex = 1 };
        }

        public override void Calculate()
        {
            X = new List<DateTime>();
            ema = new List<double>();
            high = new List<double>();
            low = new List<double>();

            int N = (int)Info.NumParam[0].Value;
            Double m = Info.NumParam[1].Value;
            int n = (int)Info.NumParam[2].Value;
            // k is the first bar count at which both the EMA and the ATR windows fit.
            int k = Math.Max(N, n);

            // Too few bars leaves all lists empty.
            if (Asset.OHLC.Count < k) return;

            double trAverage = 0;
            // The ATR seed window covers bars trSkip through k-1, exactly n bars; e.g. N=20, n=10
            // gives k=20 and bars 10 through 19.
            int trSkip = k - n;

            ema.Add(Asset.OHLC.Close(k-1));
            // The window's first bar contributes only its high-low range.
            trAverage += Asset.OHLC.High(trSkip) - Asset.OHLC.Low(trSkip);
            for (int i = trSkip+1; i < k;i++)
            {
                // True range is the largest of the bar range and the gaps between the previous
                // close and this high or low.
                double tr = High(i) - Low(i);
                tr = Math.Max(tr, Math.Abs(High(i) - Close(i - 1)));
                tr = Math.Max(tr, Math.Abs(Low(i) - Close(i - 1)));
                trAverage += tr;
            }
            trAverage /= n;
            high.Add(ema.Last() + m * trAverage);
            low.Add(ema.Last() - m * trAverage);
            X.Add(Time(k-1));

            // EMA weight is 2/(N+1); N=10 gives about 0.1818 of the move toward the new close.
            for (int i = Math.Max(N,n); i < Asset.OHLC.Count; i++)
            {
                ema.Add((Close(i) - ema.Last()) * (2.0 / (N + 1.0)) + ema.Last());
                double tr = High(i) - Low(i);
                tr = Math.Max(tr, Math.Abs(High(i) - Close(i-1)));
                tr = Math.Max(tr, Math.Abs(Low(i) - Close(i-1)));
                // Wilder-style smoothing: with n=10, previous 2 and tr 3 this gives (18+3)/10 =
                // 2.1.
                trAverage = ((trAverage * (n - 1)) + tr) / n;
                high.Add(ema.Last() + m * trAverage);
                low.Add(ema.Last() - m * trAverage);
                X.Add(Time(i));
             }
        }
    }
}
