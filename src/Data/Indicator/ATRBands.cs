/*
 * Builds volatility bands around each closing price: an average true range is seeded from the
 * first Period bars, smoothed bar by bar, then scaled by the Multiple parameter above and below
 * the close. The constructor binds two line components to the X, high_line and Low_line lists and
 * shades the area between them. Calculate rebuilds all three lists together, so they always have
 * the same length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Data.IndicatorInfo;
using ChartSellaVik.Viz;
using AreaSingleColor = ChartSellaVik.Data.IndicatorInfo.AreaSingleColor;
using System.Windows.Media;
using System.Windows;

namespace ChartSellaVik.Data.Indicator
{
    public class ATRBands : Indicator
    {
        /// <summary>
        /// These lists run in parallel: index n in each refers to the same bar, and the first entry
        /// is bar Period-1.
        /// </summary>
        public List<DateTime> X;
        public List<double> high_line;
        public List<double> Low_line;

        public ATRBands()
        {
            Info = new IndInfo(2, 2);
            Info.ShortName = "ATR Bands";
            Info.FullName = "Average True Range Bands";
            Info.Overlay = true;
            Info.NumParam[0] = new NumParam() { Name = "Period", Value = 10, Min = 1, Max = 300, Increment = 1 };
            Info.NumParam[1] = new NumParam() { Name = "Multiple", Value = 2, Min = 0, Max = 10, Increment = 0.1 };
            Info.MainLineIndex = 1;
            // Component 0 is the upper band and component 1 the lower; the area's HighIndex and
            // LowIndex refer to these positions, so reordering them means updating the area too.
            Info.LineComponent[0] = new IndicatorInfo.Line
            {
                Source = new LineSource<ATRBands, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.high_line,
                    GetYValue = y => y,
                },
                doColor = false,
                Fill = false,
                ColorBindIndex = 1,
                Name = "ATD High Band",
                Color = "Color1"
            };

            Info.LineComponent[1] = new IndicatorInfo.Line
            {
                Source = new LineSource<ATRBands, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.Low_line,
                    GetYValue = y => y,
                },
                doColor = true,
                Fill = false,
                Name = "ATR",
                Color = "Color1"
            };

            Info.AreaSingleColorComponent = new AreaSingleColor[1];
            Info.AreaSingleColorComponent[0] = new AreaSingleColor()
            {
                HighIndex = 0,
                LowIndex = 1
            };
        }

        public override void Calculate()
        {
            X = new List<DateTime>();
            high_line = new List<double>();
            Low_line = new List<double>();
            int Period = (int)Info.NumParam[0].Value;
            double k = Info.NumParam[1].Value;

            // With fewer bars than Period there is nothing to seed from, so the lists stay empty;
            // exactly Period bars give one point.
            if (Asset.OHLC.Count < Period) return;

            double prev_atr = 0;
            // The first bar has no previous close, so its true range is just high minus low.
            prev_atr += Asset.OHLC.High(0) - Asset.OHLC.Low(0);
            for (int i = 1; i < Period; i++)
            {
                double TR = Asset.OHLC.High(i) - Asset.OHLC.Low(i);
                TR = Math.Max(TR, Math.Abs(Asset.OHLC.High(i) - Asset.OHLC.Close(i - 1)));
                TR = Math.Max(TR, Math.Abs(Asset.OHLC.Low(i) - Asset.OHLC.Close(i - 1)));
                prev_atr += TR;
            }
            // The seed is the plain mean of the first Period true ranges.
            prev_atr = prev_atr / Period;
            X.Add(Asset.OHLC.Time(Period - 1));
            high_line.Add(Asset.OHLC.Close(Period - 1) + k * prev_atr);
            Low_line.Add(Asset.OHLC.Close(Period - 1) - k * prev_atr);

            for (int c = Period; c < Asset.OHLC.Count; c++)
            {
                double TR = Asset.OHLC.High(c) - Asset.OHLC.Low(c);
                TR = Math.Max(TR, Math.Abs(Asset.OHLC.High(c) - Asset.OHLC.Close(c - 1)));
                TR = Math.Max(TR, Math.Abs(Asset.OHLC.Low(c) - Asset.OHLC.Close(c - 1)));
                // Smoothing example: with Period 10, a previous average of 2.0 and a true range of
                // 3.0, the result is (2.0*9+3.0)/10 = 2.1. With Multiple 2 and a close of 100, the
                // bands are 104.2 and 95.8.
                prev_atr = (prev_atr * (Period - 1) + TR) / Period;
                X.Add(Asset.OHLC.Time(c));
                high_line.Add(Asset.OHLC.Close(c) + k * prev_atr);
                Low_line.Add(Asset.OHLC.Close(c) - k * prev_atr);
            }
        }
    }
}
