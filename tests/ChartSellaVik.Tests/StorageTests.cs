/*
 * Tests the local price store through PriceStorage and Database against a SQL Server Compact
 * database. The constructor points AppFilePath at a new temp folder and starts both; Dispose shuts
 * the database and deletes the folder. Quotes, daily prices, splits and last-update dates are
 * written and read back, including under a culture that writes a decimal comma. StartUp is also
 * run again over altered tables to check how it treats an older or unversioned schema.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using ChartSellaVik.Data;
using Xunit;

namespace ChartSellaVik.Tests
{
    // The local price store (PriceStorage over Database), each test in a data folder of its own.
    [Collection("Database")]
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// The path ends with a slash because file names are appended straight onto AppFilePath.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "sellavik-" + Guid.NewGuid().ToString("N")) + "/";
        static readonly DateTime Day = new DateTime(2024, 3, 4);

        public StorageTests()
        {
            Directory.CreateDirectory(folder);
            Program.AppFilePath = folder;
            Database.StartUp();
            PriceStorage.StartUp();
        }

        public void Dispose()
        {
            Database.Shutdown();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The store names the price table from the symbol and exchange, so this asset's table is
        /// ABC_NYSE. Shares of 3,000,000,000 exceeds int.MaxValue (2,147,483,647), so it checks
        /// that a large count survives the round trip.
        /// </summary>
        static Asset NewAsset()
        {
            return new Asset { ID = 7, Symbol = "ABC", Exchange = "NYSE", Name = "Abc Inc", Sector = "Tech", Industry = "Software",
                LastPrice = 12.5, PreviousClose = 12, Shares = 3000000000, LastSyncWithServer = new DateTime(2024, 3, 5, 16, 30, 0) };
        }

        [Fact]
        public void QuoteAndPricesComeBackInDateOrderWithTheSplitOfItsExchangeApplied()
        {
            Asset asset = NewAsset();
            PriceStorage.UpdateQuote(asset);
            OHLC ohlc = new OHLC();
            // The candles are added out of date order, with close before open, so that
            // GetHistorical must return them sorted by time.
            ohlc.Add(22, 21, 23, 20, 500, Day);
            ohlc.Add(40, 41, 42, 39, 400, new DateTime(2024, 3, 1));
            ohlc.Add(30, 31, 32, 29, 300, new DateTime(2023, 12, 29));
            // Trace: the NYSE 2-for-1 split falls after the two earlier candles, so their prices
            // are halved (close 30 to 15, 40 to 20; low 29 to 14.5, 39 to 19.5). Volume is not
            // adjusted. The NZX 4-for-1 split belongs to another exchange and changes nothing.
            PriceStorage.InsertSplit("NYSE", "ABC", new DateTime(2024, 3, 2), "2-1");
            PriceStorage.InsertSplit("NZX", "ABC", new DateTime(2024, 3, 3), "4-1");
            PriceStorage.PlainAddHistorical(asset, ohlc);

            Asset loaded = new Asset { ID = 7 };
            Assert.True(PriceStorage.GetQuote(loaded));
            Assert.Equal(("ABC", "NYSE", "Abc Inc", 12.5, 12.0, 3000000000.0), (loaded.Symbol, loaded.Exchange, loaded.Name, loaded.LastPrice, loaded.PreviousClose, loaded.Shares));
            Assert.Equal(asset.LastSyncWithServer, loaded.LastSyncWithServer);
            // A quote stored without a historical update date reads back as Database.MinDateTime.
            Assert.Equal(Database.MinDateTime, loaded.LastHistoricalServerUpdateDate);

            PriceStorage.GetHistorical(loaded);
            Assert.Equal(new[] { new DateTime(2023, 12, 29), new DateTime(2024, 3, 1), Day }, loaded.OHLC.vTime);
            Assert.Equal(new[] { 15.0, 20, 22 }, loaded.OHLC.vClose);
            Assert.Equal(new[] { 14.5, 19.5, 20 }, loaded.OHLC.vLow);
            Assert.Equal(new[] { 300.0, 400, 500 }, loaded.OHLC.vVolume);
        }

        [Fact]
        public void QuoteOfAKnownAssetIsUpdated()
        {
            Asset asset = NewAsset();
            PriceStorage.UpdateQuote(asset);
            asset.LastPrice = 13;
            asset.LastHistoricalServerUpdateDate = Day;
            PriceStorage.UpdateQuote(asset);

            Asset loaded = new Asset { ID = 7 };
            PriceStorage.GetQuote(loaded);
            Assert.Equal(13, loaded.LastPrice);
            Assert.Equal(Day, loaded.LastHistoricalServerUpdateDate);
        }

        [Fact]
        public void QuoteAndPricesAreStoredUnderACultureWithADecimalComma()
        {
            Asset asset = NewAsset();
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE, 12.25 is written as 12,25. The second UpdateQuote and the second price
            // for the same day take the update paths, and both must store numbers that read back
            // as written.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                PriceStorage.UpdateQuote(asset);
                asset.PreviousClose = 12.25;
                PriceStorage.UpdateQuote(asset);
                PriceStorage.AddHistoricalToDatabase(asset, 1, 2, 3, 0.5, 100, Day);
                PriceStorage.AddHistoricalToDatabase(asset, 5.5, 6.5, 7.5, 4.5, 200, Day);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Asset loaded = new Asset { ID = 7 };
            Assert.True(PriceStorage.GetQuote(loaded));
            Assert.Equal((12.5, 12.25), (loaded.LastPrice, loaded.PreviousClose));
            PriceStorage.GetHistorical(loaded);
            Assert.Equal((5.5, 6.5, 4.5), (loaded.OHLC.Open(0), loaded.OHLC.Close(0), loaded.OHLC.Low(0)));
        }

        [Fact]
        public void InvalidQuoteIsNotStored()
        {
            Asset asset = NewAsset();
            asset.LastPrice = double.NaN;
            PriceStorage.UpdateQuote(asset);
            // A NaN last price makes the asset invalid, so UpdateQuote stores nothing and
            // AssetExists finds no row.
            Assert.False(PriceStorage.AssetExists(7));
        }

        [Fact]
        public void PriceOfARepeatedDayReplacesTheStoredOne()
        {
            Asset asset = NewAsset();
            PriceStorage.UpdateQuote(asset);
            PriceStorage.AddHistoricalToDatabase(asset, 1, 2, 3, 0.5, 100, Day);
            // The second price for the same day replaces the first, leaving one candle with open
            // 5, close 6 and volume 200.
            PriceStorage.AddHistoricalToDatabase(asset, 5, 6, 7, 4, 200, Day);

            PriceStorage.GetHistorical(asset);
            Assert.Equal(1, asset.OHLC.Count);
            Assert.Equal((5.0, 6.0, 200.0), (asset.OHLC.Open(0), asset.OHLC.Close(0), asset.OHLC.Volumn(0)));
        }

        [Fact]
        public void PriceOfAnAssetWithoutATableThrows()
        {
            // Without an earlier UpdateQuote the asset has no price table, and the SqlCeException
            // reaches the caller.
            Assert.Throws<SqlCeException>(() => PriceStorage.AddHistoricalToDatabase(NewAsset(), 1, 2, 3, 0.5, 100, Day));
        }

        [Fact]
        public void SplitsSkipRepeatsAndMalformedRatios()
        {
            // With no splits stored, the latest split date is DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, PriceStorage.GetLatestKnownSplitDate());
            PriceStorage.InsertSplit("NYSE", "ABC", new DateTime(2019, 12, 31), "2-1");
            PriceStorage.InsertSplit("NYSE", "ABC", new DateTime(2019, 12, 31), "2-1");
            // The ratio "2-1" is stored as the factor 0.5 applied to earlier prices. The repeated
            // insert is skipped, and "3", which lacks the two-part form, is not stored.
            PriceStorage.InsertSplit("NYSE", "ABC", new DateTime(2009, 1, 2), "3");

            Assert.Equal(new Dictionary<DateTime, double> { { new DateTime(2019, 12, 31), 0.5 } }, PriceStorage.GetSplit("ABC", "NYSE"));
            Assert.Equal(new DateTime(2019, 12, 31), PriceStorage.GetLatestKnownSplitDate());
        }

        [Fact]
        public void LastUpdateKeepsTheNewestDateOfEachType()
        {
            // UpdateLastUpdate merges by key: the second call's later "quote" replaces the first,
            // while "prices", absent from it, is kept.
            PriceStorage.UpdateLastUpdate(new Dictionary<string, DateTime> { { "quote", Day }, { "prices", Day } });
            PriceStorage.UpdateLastUpdate(new Dictionary<string, DateTime> { { "quote", Day.AddHours(1) } });

            Dictionary<string, DateTime> last = PriceStorage.GetLastUpdate();
            Assert.Equal(2, last.Count);
            Assert.Equal(Day.AddHours(1), last["quote"]);
            Assert.Equal(Day, last["prices"]);
        }

        [Fact]
        public void StartUpFromVersion2DropsOnlyTheOldAssetTable()
        {
            PriceStorage.UpdateQuote(NewAsset());
            // Dropping version3 and creating version2 makes the database look like a version-2
            // store. StartUp must then drop version2 and the stored quote, create version3, and
            // keep the ABC_NYSE price table.
            Database.ExecuteNonQuery("DROP TABLE version3");
            Database.ExecuteNonQuery("create table version2 (ID INT NOT NULL PRIMARY KEY);");

            PriceStorage.StartUp();
            Assert.False(Database.TableExists("version2"));
            Assert.True(Database.TableExists("version3"));
            Assert.False(PriceStorage.AssetExists(7));
            Assert.True(Database.TableExists("ABC_NYSE"));
        }

        [Fact]
        public void StartUpWithoutAVersionWipesTheDatabase()
        {
            PriceStorage.UpdateQuote(NewAsset());
            // With no version table at all, StartUp wipes the database: it stays connected, the
            // price table is gone, and an Asset table is there again.
            Database.ExecuteNonQuery("DROP TABLE version3");

            PriceStorage.StartUp();
            Assert.True(Database.IsConnected);
            Assert.False(Database.TableExists("ABC_NYSE"));
            Assert.True(Database.TableExists("Asset"));
        }
    }
}
