/*
 * Checks indicators against values worked out by hand. Each test builds a small asset with
 * AssetOf, sets parameters through Info.NumParam, calls Load, and compares the output series to
 * four decimal places. Every bar has a volume of 1000 and an open equal to its close, so only
 * high, low and close shape the results.
 */
using System;
using ChartSellaVik.Data;
using ChartSellaVik.Data.Indicator;
using Xunit;

namespace ChartSellaVik.Tests
{
    public class IndicatorTests
    {
        #region Helper

        // an asset as Program.AssetFromCSV builds it: one OHLC row a day
        private static Asset AssetOf(double[] high, double[] low, double[] close)
        {
            // Live updates are turned off, so the asset holds only the rows added here.
            Asset a = new Asset();
            a.DoLiveUpdates = false;
            for (int i = 0; i < close.Length; i++)
            {
                a.OHLC.Add(close[i], close[i], high[i], low[i], 1000, new DateTime(2020, 1, 6).AddDays(i));
            }
            return a;
        }

        /// <summary>
        /// Closes alone give flat bars where high, low and close are the same.
        /// </summary>
        private static Asset AssetOf(params double[] close)
        {
            return AssetOf(close, close, close);
        }

        /// <summary>
        /// Lengths must match exactly. Values only need to match to four decimals, which allows for
        /// repeating fractions.
        /// </summary>
        private static void Equal(double[] expected, System.Collections.Generic.List<double> actual)
        {
            Assert.Equal(expected.Length, actual.Count);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i], actual[i], 4);
            }
        }

        #endregion

        [Fact]
        public void WMA_WeighsNewestCloseMost()
        {
            Asset asset = AssetOf(1, 2, 3, 4, 6);
            WMA wma = new WMA();
            wma.Info.NumParam[0].Value = 3;
            wma.Load(asset);

            // (3*c[i] + 2*c[i-1] + c[i-2]) / 6
            Equal(new[] { 14 / 6.0, 20 / 6.0, 29 / 6.0 }, wma.Y);
            // With a period of 3, the first value belongs to bar 2, the first bar that has three
            // closes.
            Assert.Equal(asset.OHLC.Time(2), wma.X[0]);
        }

        [Fact]
        public void DisparityIndex_PercentFromMovingAverage()
        {
            DisparityIndex di = new DisparityIndex();
            di.Info.NumParam[0].Value = 2;
            di.Load(AssetOf(10, 12, 11, 13));

            // SMA(2) = 11, 11.5, 12
            Equal(new[] { 100 / 11.0, -50 / 11.5, 100 / 12.0 }, di.Y);
        }

        [Fact]
        public void BollingerBandPercentB_PlaceWithinBands()
        {
            BollingerBandPercentB pb = new BollingerBandPercentB();
            pb.Info.NumParam[0].Value = 3;
            pb.Info.NumParam[1].Value = 2;
            pb.Load(AssetOf(2, 4, 6, 5));

            // 2,4,6: mean 4, stdev sqrt(8/3); 4,6,5: close on the mean
            Equal(new[] { 0.5 + 2 / (4 * Math.Sqrt(8 / 3.0)), 0.5 }, pb.Y);
        }

        [Fact]
        public void MACD_LinesSignalAndHistogram()
        {
            MACD macd = new MACD();
            macd.Info.NumParam[0].Value = 2;
            macd.Info.NumParam[1].Value = 3;
            macd.Info.NumParam[2].Value = 2;
            macd.Load(AssetOf(10, 13, 16));

            // EMA(2): 10, 12, 14.6667; EMA(3): 10, 11.5, 13.75
            Equal(new[] { 0, 0.5, 11 / 12.0 }, macd.macd);
            // The signal is EMA(2) of the MACD line: 0, then 2/3 of 0.5 = 1/3, then 1/3 + 2/3 *
            // (11/12 - 1/3) = 13/18.
            Equal(new[] { 0, 1 / 3.0, 13 / 18.0 }, macd.signal);
            // The histogram is the MACD line minus the signal at each bar.
            Equal(new[] { 0, 1 / 6.0, 11 / 12.0 - 13 / 18.0 }, macd.histogram);
        }

        private static PSAR LoadPSAR(double[] high, double[] low, double[] close)
        {
            PSAR psar = new PSAR();
            // The first parameter is the step and the second is the maximum of the acceleration
            // factor.
            psar.Info.NumParam[0].Value = 0.1;
            psar.Info.NumParam[1].Value = 0.2;
            psar.Load(AssetOf(high, low, close));
            return psar;
        }

        [Fact]
        public void PSAR_RisingTrendClimbsBelowLows()
        {
            PSAR psar = LoadPSAR(
                new double[] { 10, 11, 12, 13, 14 },
                new double[] { 8, 9, 10, 11, 12 },
                new double[] { 9, 10.5, 11.5, 12.5, 13.5 });

            // step 0.1 reaches the maximum 0.2 at once; bar 2's SAR 8.6 is held under the low of bar 0
            Equal(new[] { 8, 8, 8.8, 9.64 }, psar.Y);
        }

        [Fact]
        public void PSAR_ReversesWhenPricePiercesIt()
        {
            PSAR psar = LoadPSAR(
                new double[] { 10, 11, 9, 8, 12 },
                new double[] { 8, 9, 7, 6, 9 },
                new double[] { 9, 10.5, 7.5, 6.5, 11.5 });

            // bar 2 falls under 8: SAR jumps to the high 11; bar 4 rises over 10: SAR drops to the low 6
            Equal(new double[] { 8, 11, 11, 6 }, psar.Y);
        }

        [Fact]
        public void ShortHistory_GivesNoValues()
        {
            Asset asset = AssetOf(10, 11, 12, 11, 10);
            KeltnerChannels kc = new KeltnerChannels();
            kc.Load(asset);
            RSI rsi = new RSI();
            rsi.Load(asset);

            // both want more than five bars at their default periods of 10
            Assert.Empty(kc.X);
            Assert.Empty(rsi.X);
        }

        [Fact]
        public void FlatPrices_OscillatorsAtMiddle()
        {
            Asset asset = AssetOf(5, 5, 5, 5);
            FullStochastic fs = new FullStochastic();
            fs.Info.NumParam[0].Value = 2;
            fs.Info.NumParam[1].Value = 1;
            fs.Info.NumParam[2].Value = 1;
            fs.Load(asset);
            BollingerBandPercentB pb = new BollingerBandPercentB();
            pb.Info.NumParam[0].Value = 2;
            pb.Load(asset);
            RSI rsi = new RSI();
            rsi.Info.NumParam[0].Value = 2;
            rsi.Load(asset);

            // no range, no band width, no gains or losses
            Equal(new double[] { 50, 50, 50 }, fs.D);
            Equal(new[] { 0.5, 0.5, 0.5 }, pb.Y);
            Equal(new double[] { 50, 50 }, rsi.Y);
        }

        [Fact]
        public void Aroon_FreshHighIsHundred()
        {
            Aroon aroon = new Aroon();
            aroon.Info.NumParam[0].Value = 3;
            aroon.Load(AssetOf(1, 2, 3, 4));

            // each bar a new high; the low of the window two bars back
            Equal(new double[] { 100, 100 }, aroon.up);
            Equal(new[] { 100 / 3.0, 100 / 3.0 }, aroon.down);
        }

        [Fact]
        public void HeikinAshi_OpensFromPreviousCandle()
        {
            HeikinAshi ha = new HeikinAshi();
            ha.Load(AssetOf(
                new double[] { 11, 13, 8 },
                new double[] { 9, 10, 6 },
                new double[] { 10, 12, 7 }));

            // close (O+H+L+C)/4; open the middle of the previous candle's body, above bar 2's gap down
            Equal(new[] { 11.75, 7 }, ha.xClose);
            Equal(new[] { 10, 10.875 }, ha.xOpen);
            Equal(new[] { 13, 10.875 }, ha.xHigh);
            Equal(new double[] { 10, 6 }, ha.xLow);
        }

        [Fact]
        public void VWATP_PeriodOneIsTypicalPrice()
        {
            VWATP vwatp = new VWATP();
            vwatp.Info.NumParam[0].Value = 1;
            vwatp.Load(AssetOf(new double[] { 12, 13 }, new double[] { 9, 10 }, new double[] { 10, 13 }));

            // With one bar, the volume weighting cancels, leaving (H + L + C) / 3: (12 + 9 + 10) /
            // 3 and (13 + 10 + 13) / 3.
            Equal(new double[] { 31 / 3.0, 12 }, vwatp.Y);
        }

        [Fact]
        public void Swings_SameWhenCalculatedAgain()
        {
            // bar 2 breaks out both ways, bar 3 makes a new high, the rest stay in range
            double[] high = new double[20], low = new double[20], close = new double[20];
            for (int i = 0; i < 20; i++)
            {
                high[i] = i < 4 ? new double[] { 10, 10, 12, 13 }[i] : 12.5;
                low[i] = i < 4 ? new double[] { 8, 8, 6, 7 }[i] : 7;
                close[i] = 10;
            }
            Asset asset = AssetOf(high, low, close);
            FractalSwings fractal = new FractalSwings();
            fractal.Load(asset);
            AutoSwing auto = new AutoSwing();
            auto.Load(asset);
            // Calculate runs a second time after Load has already calculated. Matching values show
            // that a repeat run adds no swings.
            fractal.Calculate();
            auto.Calculate();

            // with no swing yet, an outside bar starts with the low
            Equal(new double[] { 6, 13 }, fractal.Y);
            Equal(new double[] { 6, 13 }, auto.Y);
        }

        [Fact]
        public void SwingForecaster_RegularZigzagLearnsFastest()
        {
            double[] close = new double[30];
            for (int i = 0; i < close.Length; i++)
            {
                // The closes alternate between 10 and 12, so every swing is 2 long and reverses
                // the one before it.
                close[i] = i % 2 == 0 ? 10 : 12;
            }
            SwingForecaster forecaster = new SwingForecaster(AssetOf(close));

            // every swing repeats the one before it: the fastest rate of the search (0.01 to 0.25) forecasts best
            Assert.Equal(0.25, forecaster.LearningRate, 4);
        }
    }
}
