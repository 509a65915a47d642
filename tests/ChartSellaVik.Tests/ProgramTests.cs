/*
 * Checks program-level behaviour that needs no server: reading a price CSV into an Asset, OHLC
 * period changes and empty-candle counting, fundamentals that fall back to stored figures and
 * raise property changes, forecaster training, watch-list lookup, and a session saved and restored
 * through the local database. Program.AssetList and the database are static and shared, so each
 * test that adds to the list removes what it added in a finally block. The session test sets
 * Program.AppFilePath and the private session file name before starting Database and PriceStorage,
 * and shuts the database down before deleting its folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ChartSellaVik.Data;
using Xunit;

namespace ChartSellaVik.Tests
{
    /// <summary>
    /// The "Database" collection stops xUnit running these tests in parallel with the other classes
    /// marked the same way, since they all touch Program's static list and the one database.
    /// </summary>
    [Collection("Database")]
    public class ProgramTests
    {
        /// <summary>
        /// Each call makes a new folder named from a fresh GUID, so the file can take any name (the
        /// asset name is read from it) without clashing between tests or runs; the folder is left
        /// on disk.
        /// </summary>
        static string WriteCsv(string name, string text)
        {
            string dir = Path.Combine(Path.GetTempPath(), "SellaVikCsv" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void CsvFileOpensAsAnAssetWithoutLiveUpdates()
        {
            // Of the five data rows, three are dropped: the weekend row, the short row and the row
            // whose open and close don't parse. That leaves two weekday candles with closes 11 and
            // 13, so LastPrice is the later close, 13, and High(1) is that row's high, 14.
            string file = WriteCsv("ACMECORP.csv",
                "Date,Open,High,Low,Close,Volume\n" +
                "2024-01-05,10,12,9,11,100\n" +
                "2024-01-06,11,13,10,12,100\n" +   // a Saturday: left out
                "2024-01-08,11\n" +               // cut short: left out, the rows after it still read
                "2024-01-08,11,14,10,13,200\n" +
                "2024-01-09,x,15,11,y,300\n");     // no close: left out

            Asset asset = Program.AssetFromCSV(file);

            Assert.Equal(2, asset.OHLC.Count);
            Assert.Equal(13, asset.LastPrice);
            Assert.Equal("ACMECORP", asset.Name);
            // The eight-letter file name is cut to its first six letters for the symbol.
            Assert.Equal("ACMECO", asset.Symbol);
            Assert.False(asset.DoLiveUpdates);
            Assert.Equal(14, asset.OHLC.High(1));
            Assert.Equal("", asset.Sector);   // the asset tab reads them: no fundamentals, not null
            Assert.Equal("", asset.Industry);
        }

        [Fact]
        public void CsvFileWithoutPricesIsRefused()
        {
            // The header has no price columns, so no candle can be read; Assert.Throws matches the
            // exact type, so a plain Exception is expected and not a subclass.
            string file = WriteCsv("empty.csv", "Name,Value\nA,1\n");

            Assert.Throws<Exception>(() => Program.AssetFromCSV(file));
        }

        [Fact]
        public void EmptyCandlesAreCountedOnceAgainstTheDailyPrices()
        {
            OHLC ohlc = new OHLC();
            // Running the load twice, with Clear between, checks that the empty-candle share is
            // not counted twice.
            for (int load = 0; load < 2; load++)   // as PriceStorage.GetHistorical loads the prices again
            {
                ohlc.Clear();
                for (int i = 0; i < 10; i++)
                {
                    // Open, close and low are all 10; the first two days also have high 10, so
                    // their range is zero. That gives 2 empty of 10 candles, 0.2, and it must stay
                    // 0.2 after the second load and after the weekly change. The day offsets skip
                    // the weekend: Monday to Friday of one week, then of the next.
                    double high = i < 2 ? 10 : 11;   // two flat days
                    ohlc.Add(10, 10, high, 10, 100, new DateTime(2024, 1, 8).AddDays(i < 5 ? i : i + 2));
                }
            }
            Assert.Equal(0.2, ohlc.PercentEmptyCandles);

            ohlc.ChangePeriod(Periods.Weekly);

            Assert.Equal(0.2, ohlc.PercentEmptyCandles);
            // After ChangePeriod the OHLC must report zero subscribers.
            Assert.Equal(0, ohlc.GetSubscriberCount());
        }

        [Fact]
        public void FundamentalsFallBackToTheServerFiguresAndTellTheView()
        {
            // CalculatedDivYield falls back to the stored DivYield of 2.5 while DPS or LastPrice
            // is unset. With DPS 1 and LastPrice 50 it becomes 1 / 50 as a percent, which is 2.
            Asset asset = new Asset() { DivYield = 2.5 };
            Assert.Equal(2.5, asset.CalculatedDivYield);   // no dividend per share
            asset.DPS = 1;
            Assert.Equal(2.5, asset.CalculatedDivYield);   // no price yet
            asset.LastPrice = 50;
            Assert.Equal(2, asset.CalculatedDivYield);

            List<string> changed = new List<string>();
            // Records each raised PropertyName, so the test can check that setting PE also
            // announces CalculatedPE for anything bound to the calculated figure.
            asset.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            asset.PE = 12;
            Assert.Equal(12, asset.CalculatedPE);
            Assert.Contains("CalculatedPE", changed);
        }

        [Fact]
        public void ForecasterLearnsOnAfterTargetsOfZero()
        {
            // A one-input NLMS is trained twice towards 0 and then once towards 3 on input 1. It
            // must then predict 3 to six decimal places, so the earlier zero targets must not stop
            // it learning.
            ChartSellaVik.Data.AI.NLMS nlms = new ChartSellaVik.Data.AI.NLMS(1);
            nlms.Train(new double[] { 1 }, 0);
            nlms.Train(new double[] { 1 }, 0);
            nlms.Train(new double[] { 1 }, 3);

            Assert.Equal(3, nlms.Evaluate(new double[] { 1 }), 6);
        }

        [Fact]
        public void WeeklyPeriodJoinsEachWeekAndDailyRestoresTheDays()
        {
            OHLC ohlc = new OHLC();
            DateTime monday = new DateTime(2024, 1, 8);
            // Seven days: Monday to Friday of one week, then Monday and Tuesday of the next.
            // OHLC.Add takes close first, then open, high, low, volume and time.
            double[] closes = { 10, 11, 9, 12, 13, 14, 15 };
            for (int i = 0; i < closes.Length; i++)
            {
                DateTime day = monday.AddDays(i < 5 ? i : i + 2);
                ohlc.Add(closes[i], closes[i] - 1, closes[i] + 1, closes[i] - 2, 100, day);
            }

            // Trace of the first weekly candle: open is the first day's open (10 - 1 = 9), close
            // is the last day's close (13), high is the highest high (13 + 1 = 14), low is the
            // lowest low (9 - 2 = 7), and volume is 5 × 100 = 500. The candle is stamped with that
            // week's Monday.
            ohlc.ChangePeriod(Periods.Weekly);

            Assert.Equal(2, ohlc.Count);
            Assert.Equal(monday, ohlc.Time(0));
            Assert.Equal(9, ohlc.Open(0));
            Assert.Equal(13, ohlc.Close(0));
            Assert.Equal(14, ohlc.High(0));
            Assert.Equal(7, ohlc.Low(0));
            Assert.Equal(500, ohlc.Volumn(0));
            Assert.Equal(monday.AddDays(7), ohlc.Time(1));
            // Increment moves by whole periods: two weekly steps from Monday land 14 days on.
            // After the switch back to Daily, two steps are two days.
            Assert.Equal(monday.AddDays(14), ohlc.Increment(monday, 2));

            ohlc.ChangePeriod(Periods.Daily);

            // Switching back to Daily must give all seven original candles back, so the weekly
            // change must not throw away the daily ones.
            Assert.Equal(7, ohlc.Count);
            Assert.Equal(monday.AddDays(2), ohlc.Increment(monday, 2));
        }
    
        [Fact]
        public void SearchResultAlreadyInTheWatchListGivesTheListedAsset()
        {
            // AlreadyGot is expected to match by ID alone. It returns the instance already in the
            // list, not the search result passed in, and null when no listed ID matches; the
            // finally removes the added asset from the shared list.
            Asset listed = new Asset() { ID = 424242 };
            Program.AssetList.Add(listed);
            try
            {
                Assert.Same(listed, Program.AlreadyGot(new Asset() { ID = 424242 }));
                Assert.Null(Program.AlreadyGot(new Asset() { ID = 424243 }));
            }
            finally
            {
                Program.AssetList.Remove(listed);
            }
        }

        [Fact]
        public void WatchListSavedAtShutDownIsRestoredAtTheNextStart()
        {
            // The path ends with a slash because file names are appended straight onto
            // AppFilePath, as in the session file name set below.
            string folder = Path.Combine(Path.GetTempPath(), "SellaVikSession" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(folder);
            Program.AppFilePath = folder;
            // Program.StartUp names the session file so, from the settings' session name
            typeof(Program).GetField("sessionFile", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, folder + "s1_session.dat");
            Database.StartUp();
            PriceStorage.StartUp();
            foreach (int id in new[] { 12, 5 })
            {
                // Each asset is stored with UpdateQuote before it is listed, so LoadLastSession
                // can rebuild it from the database. The IDs 12 then 5 check that list order, not
                // ID order, comes back.
                Asset asset = new Asset { ID = id, Symbol = "S" + id, Exchange = "NYSE", Name = "N" + id, Sector = "", Industry = "", LastPrice = 1, PreviousClose = 1 };
                PriceStorage.UpdateQuote(asset);
                Program.AssetList.Add(asset);
            }
            try
            {
                // ShutDown saves the list. Clearing the list and starting the Database again, as
                // the next run would, means the symbols and names asserted afterwards can only
                // have come from what was saved.
                Program.ShutDown();
                Program.AssetList.Clear();

                Database.StartUp();
                Program.LoadLastSession();

                Assert.Equal(new[] { "S12", "S5" }, Program.AssetList.ConvertAll(a => a.Symbol));
                Assert.Equal("N5", Program.AssetList[1].Name);
            }
            finally
            {
                Program.AssetList.Clear();
                // The database is shut down before its folder is deleted, so the folder is no
                // longer in use.
                Database.Shutdown();
                Directory.Delete(folder, true);
            }
        }
    }
}
