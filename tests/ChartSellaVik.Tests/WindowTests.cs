using System.ComponentModel;
using System.Threading;
using ChartSellaVik.Data;
using ChartSellaVik.Data.Search;
using Xunit;

namespace ChartSellaVik.Tests
{
    [CollectionDefinition("Window", DisableParallelization = true)]
    public class WindowCollection
    {
    }

    // Program.AssetList is shared: these run alone.
    [Collection("Window")]
    public class WindowTests
    {
        // a search whose download fails, as SellaVikSearch's does when the server can't be reached
        private class OfflineSearch : Search
        {
            protected override void SearchFunction(object sender, DoWorkEventArgs e)
            {
                throw new SellaVik.DownloadFailedException("offline");
            }
        }

        [Fact]
        public void SearchResult_AlreadyInWatchList_GivesTheListedAsset()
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
        public void Search_DownloadFailed_ReportsDownloadError()
        {
            Search search = new OfflineSearch();
            Search.SearchStatus status = Search.SearchStatus.OK;
            ManualResetEvent done = new ManualResetEvent(false);
            search.OnSearchComplete += (s, assets) => { status = s; done.Set(); };

            search.StartSearch("IBM");

            Assert.True(done.WaitOne(10000));
            Assert.Equal(Search.SearchStatus.DownloadError, status);
        }
    }
}
