/*
 * Runs the program's server-facing code against a local VendorServer. The fixture starts the
 * server on a free port, makes it WebRequest.DefaultWebProxy so requests using the default proxy
 * reach it, and opens a new database in its own folder before SellaVik.StartUp. The tests cover
 * search through SellaVikSearch's completion event, loading and extending prices, refreshing
 * quotes, applying splits, registration and a settings fetch. Failure paths are reached by
 * pointing the default proxy, for the length of one action, at a closed port or at a second server
 * without data. One fixture and one database serve the whole class, so assets stored by one test
 * stay in the store for the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ChartSellaVik.Data;
using ChartSellaVik.Data.Search;
using ChartSellaVik.Stubs;
using Xunit;

namespace ChartSellaVik.Tests
{
    /// <summary>
    /// Starts the vendor-server stand-in, points the program's proxy at it and opens a fresh local store.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public VendorServer Server = new VendorServer();
        public IWebProxy Proxy;

        public ServerFixture()
        {
            // Start(0) returns the port the server listens on, which becomes the proxy port; the
            // proxy is kept in Proxy so Through can put it back.
            Proxy = new WebProxy("127.0.0.1", Server.Start(0));
            WebRequest.DefaultWebProxy = Proxy;
            Program.AppFilePath = Path.Combine(Path.GetTempPath(), "sellavik-server-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(Program.AppFilePath);
            // AppFilePath names the new folder first; then Database, PriceStorage and SellaVik are
            // started in that order.
            Database.StartUp();
            PriceStorage.StartUp();
            SellaVik.StartUp();
        }

        public void Dispose()
        {
            // Stops the server and closes the database, but leaves the temp folder on disk.
            Server.Stop();
            Database.Shutdown();
        }
    }

    [Collection("Database")]
    public class ServerTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;

        public ServerTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Turns the event-based search into a blocking call: the handler stores the status and
        /// assets and then sets the event. The wait is capped at 20 seconds, and the test fails if
        /// no completion arrives.
        /// </summary>
        static Tuple<Search.SearchStatus, List<Asset>> RunSearch(string query)
        {
            Tuple<Search.SearchStatus, List<Asset>> result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            SellaVikSearch search = new SellaVikSearch();
            search.OnSearchComplete += (status, assets) => { result = Tuple.Create(status, assets); done.Set(); };
            search.StartSearch(query);
            Assert.True(done.WaitOne(20000), "the search never completed");
            return result;
        }

        // as MainWindow.SearchComplete adds a search result to the watch list
        static Asset Add(string symbol)
        {
            // Single fails the test unless exactly one result carries the symbol. UpdateQuote then
            // stores the quote, which also gives the asset its price table, so the price loads
            // that follow have somewhere to write.
            Asset asset = RunSearch(symbol).Item2.Single(a => a.Symbol == symbol);
            PriceStorage.UpdateQuote(asset);
            return asset;
        }

        /// <summary>
        /// Binding to port 0 gets a free loopback port; stopping the listener at once leaves
        /// nothing listening there, so connections to it are refused.
        /// </summary>
        static int ClosedPort()
        {
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            return port;
        }

        // runs the action with the program's proxy at another port
        void Through(int port, Action action)
        {
            // DefaultWebProxy is process-wide, so every request made during the action goes to the
            // given port. The finally restores the fixture's proxy even when an assertion inside
            // throws.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            try
            {
                action();
            }
            finally
            {
                WebRequest.DefaultWebProxy = fixture.Proxy;
            }
        }

        [Fact]
        public void SearchFindsAnAssetWithItsQuote()
        {
            var result = RunSearch("acme");

            Assert.Equal(Search.SearchStatus.OK, result.Item1);
            Asset acme = Assert.Single(result.Item2);
            Assert.Equal("ACME", acme.Symbol);
            Assert.Equal("NYSE", acme.Exchange);
            Assert.Equal(121.00, acme.LastPrice);
            Assert.Equal(118.41, acme.PreviousClose);
            Assert.True(acme.IsValid);
        }

        [Fact]
        public void SearchQueryReachesTheServerWhole()
        {
            // First checks that EncodeTo64 encodes non-ASCII text as UTF-8 base64 by decoding it
            // back. Then it sends the same query, which must come back OK with no assets, not as
            // an error.
            Assert.Equal("Газпром", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(SellaVikSearch.EncodeTo64("Газпром"))));

            var result = RunSearch("Газпром");   // "0JPQsNC30L/RgNC+0Lw=" in base64

            Assert.Equal(Search.SearchStatus.OK, result.Item1);
            Assert.Empty(result.Item2);
        }

        [Fact]
        public void PricesAreDownloadedAndKept()
        {
            Asset globex = Add("GLBX");

            // The downloaded candles must match, time for time and close for close, what a new
            // Asset with the same ID reads back through GetQuote and GetHistorical.
            Program.LoadPrices(globex);

            Assert.Equal(200, globex.OHLC.Count);
            Assert.Equal(new DateTime(2026, 12, 9), globex.OHLC.rTime.Last());
            Asset kept = new Asset() { ID = globex.ID };
            PriceStorage.GetQuote(kept);
            PriceStorage.GetHistorical(kept);
            Assert.Equal(globex.OHLC.rTime, kept.OHLC.rTime);
            Assert.Equal(globex.OHLC.rClose, kept.OHLC.rClose);
        }

        [Fact]
        public void MorePricesReachBackUntilAllAreHeld()
        {
            Asset kiwi = Add("KWF");
            Program.LoadPrices(kiwi);

            // The first call reaches back from 200 to 300 candles. The second finds nothing older
            // and leaves the count at 300, so nothing is added twice.
            Program.LoadMorePrices(kiwi);
            Assert.Equal(300, kiwi.OHLC.Count);
            Assert.Equal(new DateTime(2025, 10, 16), kiwi.OHLC.rTime.First());

            Program.LoadMorePrices(kiwi);
            Assert.Equal(300, kiwi.OHLC.Count);
        }

        [Fact]
        public void CurrentQuotesUpdateOnlyTheOldOnes()
        {
            // LoadCurrentQuotes works over AssetList. The asset with the earlier
            // LastSyncWithServer is refreshed and stored, while the more recently synced one keeps
            // its set price of 1. Both are removed in finally before the asserts, so the shared
            // list is left clean even if loading throws.
            Asset old = new Asset() { ID = 3, Symbol = "KWF", Exchange = "NZX", LastPrice = 1, PreviousClose = 1, LastSyncWithServer = new DateTime(2026, 12, 1) };
            Asset current = new Asset() { ID = 2, Symbol = "GLBX", Exchange = "NASDAQ", LastPrice = 1, PreviousClose = 1, LastSyncWithServer = new DateTime(2026, 12, 9) };
            Program.AssetList.Add(old);
            Program.AssetList.Add(current);
            try
            {
                Program.LoadCurrentQuotes();
            }
            finally
            {
                Program.AssetList.Remove(old);
                Program.AssetList.Remove(current);
            }

            Assert.Equal(7.74, old.LastPrice);
            Assert.Equal(12.7, old.PE);
            Assert.False(old.IsQuoteUpdateOld);
            Assert.Equal(1, current.LastPrice);
            Asset kept = new Asset() { ID = 3 };
            PriceStorage.GetQuote(kept);
            Assert.Equal(7.74, kept.LastPrice);
        }

        [Fact]
        public void SplitFromTheServerIsAppliedToEarlierPrices()
        {
            Asset acme = Add("ACME");

            Program.LoadPrices(acme);

            // Finds the split day among the loaded times and checks the close on the candle before
            // it: 219.17 / 2 = 109.585, which lies inside the 105 to 115 range.
            int split = acme.OHLC.rTime.IndexOf(new DateTime(2026, 6, 1));
            Assert.InRange(acme.OHLC.rClose[split - 1], 105, 115); // 219.17 as traded, before the 2-for-1 split
        }

        [Fact]
        public void KeyIsRefusedAndTheProgramStaysUnregistered()
        {
            // A key the server refuses must give any result other than Validated and leave
            // IsRegistered false.
            Assert.NotEqual(legal.Registration.RegistrationResult.Validated, legal.Registration.Register("ABCD-EFGH-1234"));
            Assert.False(legal.Registration.IsRegistered);
        }

        [Fact]
        public void ChildrenCountIsFetchedAndKept()
        {
            // The saved setting is reset to 0 first, so the 48213 asserted afterwards can only
            // have come from GetChildren.
            Properties.Settings.Default.children_count = 0;

            Program.GetChildren();

            Assert.Equal(48213, Properties.Settings.Default.children_count);
        }

        [Fact]
        public void SearchWithTheServerUnreachableSaysSo()
        {
            // With the server unreachable, the search must still complete through its event, with
            // DownloadError as the status.
            Through(ClosedPort(), () => Assert.Equal(Search.SearchStatus.DownloadError, RunSearch("ACME").Item1));
        }

        [Fact]
        public void UnreachableServerFailsTheDownload()
        {
            Asset asset = new Asset() { ID = 4, Symbol = "NEW", Exchange = "NYSE" };

            // A refused connection must surface from LoadPrices as
            // SellaVik.DownloadFailedException.
            Through(ClosedPort(), () => Assert.Throws<SellaVik.DownloadFailedException>(() => Program.LoadPrices(asset)));
        }

        [Fact]
        public void DatesHoldOfflineAndContactingAgainRestoresThem()
        {
            Asset asset = new Asset() { ID = 5, Symbol = "OLD", Exchange = "NYSE", LastSyncWithServer = new DateTime(2026, 12, 1) };
            int raised = 0;
            // Counts UpdatedFromServerEvent firings. The handler is removed in finally because
            // SellaVik.MySelf is shared by every test.
            SellaVik.UpdatedFromServerEventHanlder counter = () => raised++;
            SellaVik.MySelf.UpdatedFromServerEvent += counter;
            try
            {
                // A forced update through a closed port must leave HasContactedServer false, raise
                // no event and leave the asset needing an update. A second forced update through
                // the working proxy must set the flag and raise the event exactly once.
                Through(ClosedPort(), () => SellaVik.ForceUpdate());
                Assert.False(SellaVik.MySelf.HasContactedServer);
                Assert.True(SellaVik.NeedUpdating(asset));
                Assert.Equal(0, raised);

                SellaVik.ForceUpdate();
                Assert.True(SellaVik.MySelf.HasContactedServer);
                Assert.Equal(1, raised);
            }
            finally
            {
                SellaVik.MySelf.UpdatedFromServerEvent -= counter;
            }
        }

        [Fact]
        public void BlankAnswerIsReportedBySearch()
        {
            // An empty query must end with the ServerIsBlank status.
            Assert.Equal(Search.SearchStatus.ServerIsBlank, RunSearch("").Item1);
        }

        [Fact]
        public void DatabaseTroubleIsReportedAndFailsTheDownload()
        {
            Asset acme = new Asset() { ID = 1, Symbol = "ACME", Exchange = "NYSE" };
            // This second server reads its data from a folder with no vendor data.
            // LoopGetStringFromServer must report its answer as ServerCannotContactDatabase, and
            // GetPrices must turn that into DownloadFailedException, leaving the asset's OHLC
            // empty.
            VendorServer troubled = new VendorServer(Path.Combine(Path.GetTempPath(), "no-vendor-data"));

            try
            {
                Through(troubled.Start(0), () =>
                {
                    Assert.Equal(WebStatus.ServerCannotContactDatabase, SellaVik.LoopGetStringFromServer(SellaVik.lastupdate_url).Status);
                    Assert.Throws<SellaVik.DownloadFailedException>(() => SellaVik.GetPrices(acme, true, false));
                });
            }
            finally
            {
                troubled.Stop();
            }
            Assert.Equal(0, acme.OHLC.Count);
        }
    }
}
