using System.Net;
using System.Net.Sockets;
using System.Threading;
using ChartSellaVik.Data;
using ChartSellaVik.Data.Search;
using Xunit;

namespace ChartSellaVik.Tests
{
    // Program.AssetList and the program's proxy are shared with the server's tests
    [Collection("Database")]
    public class WindowTests
    {
        [Fact]
        public void SearchResultAlreadyInTheWatchListGivesTheListedAsset()
        {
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
        public void SearchWithTheServerUnreachableSaysSo()
        {
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();

            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            try
            {
                Search.SearchStatus status = Search.SearchStatus.OK;
                ManualResetEvent done = new ManualResetEvent(false);
                SellaVikSearch search = new SellaVikSearch();
                search.OnSearchComplete += (s, assets) => { status = s; done.Set(); };
                search.StartSearch("ACME");

                Assert.True(done.WaitOne(20000), "the search never completed");
                Assert.Equal(Search.SearchStatus.DownloadError, status);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }
    }
}
