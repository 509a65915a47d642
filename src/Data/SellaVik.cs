/*
 * Talks to the vendor's data server over HTTP and stores its answers through PriceStorage. StartUp
 * downloads each exchange's last update date and any splits newer than the latest one stored. It
 * keeps those dates in lastUpdate and sets HasContactedServer, and it raises
 * UpdatedFromServerEvent only after a successful contact. NeedUpdating compares an asset's last
 * sync with its exchange's date. GetQuoteBatch uses it to ask quotes only for stale live assets,
 * and GetPrices fetches price rows before or after those the asset already holds. Every download
 * goes through LoopGetStringFromServer's retries, and GetRows turns any answer that is not OK into
 * a DownloadFailedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using ChartSellaVik.Helper;

namespace ChartSellaVik.Data
{
    /// <summary>
    /// The client of the vendor's data server: exchange dates, splits, quotes and prices.
    /// Every list it asks for comes back as a line with the number of rows, then one row a line,
    /// fields split by '|'. An empty answer is a blank server; "DATABASE ERROR" is the server's
    /// database trouble.
    /// </summary>
    public class SellaVik : INotifyPropertyChanged
    {
        #region Definitions
        public static string server_url = "http://www.search-service.example/data/access/";
        public static string lastupdate_url = server_url + "lastupdate.php";
        /// <summary>
        /// The {0} placeholders are filled with string.Format: a yyyy-MM-dd date, a comma-separated
        /// list of IDs, or a single ID.
        /// </summary>
        public static string splits_url = server_url + "splits.php?after={0}";
        public static string quotes_url = server_url + "quotes.php?ids={0}";
        public static string prices_url = server_url + "prices.php?id={0}";
        const string DatabaseError = "DATABASE ERROR";
        /// <summary>
        /// Three attempts, 300 ms apart, before a download gives up. A download that fails
        /// completely spends about 0.9 s sleeping, because a wait follows every failed try, the
        /// last one included.
        /// </summary>
        const int Tries = 3;
        const int RetryWait = 300;

        /// <summary>
        /// Maps each exchange name to the date of its latest server update. It is reloaded from
        /// PriceStorage at each StartUp, and NeedUpdating reads it.
        /// </summary>
        static Dictionary<string, DateTime> lastUpdate = new Dictionary<string, DateTime>();
        #endregion

        #region Instance
        /// <summary>
        /// The single instance that carries the events and HasContactedServer, which the static
        /// methods use.
        /// </summary>
        public static SellaVik MySelf = new SellaVik();

        public delegate void UpdatedFromServerEventHanlder();
        /// <summary>
        /// Starts with an empty handler, so raising the event never meets null.
        /// </summary>
        public event UpdatedFromServerEventHanlder UpdatedFromServerEvent = delegate { };

        bool _hascontactedserver;
        public bool HasContactedServer
        {
            get { return _hascontactedserver; }
            set
            {
                // Only a real change raises PropertyChanged.
                if (value != _hascontactedserver)
                {
                    _hascontactedserver = value;
                    OnPropertyChanged("HasContactedServer");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public class DownloadFailedException : ApplicationException
        {
            public DownloadFailedException(string message) : base(message)
            {
                // Every such exception is logged as soon as it is created.
                Debug.WriteLine(message);
            }
        }
        #endregion

        #region Server contact
        public static void StartUp()
        {
            bool contacted = false;
            // A failure in either download skips the rest of the contact, but the dates already
            // stored are still loaded below.
            try
            {
                // If an exchange appears twice, its last row wins.
                Dictionary<string, DateTime> dates = new Dictionary<string, DateTime>();
                foreach (string[] row in GetRows(lastupdate_url))
                {
                    dates[row[0]] = ParseDate(row[1]);
                }
                PriceStorage.UpdateLastUpdate(dates);

                // Asks only for splits after the latest one stored, so a repeat start-up does not
                // download the same splits again.
                string after = DateString(PriceStorage.GetLatestKnownSplitDate());
                foreach (string[] row in GetRows(string.Format(splits_url, after)))
                {
                    PriceStorage.InsertSplit(row[0], row[1], ParseDate(row[2]), row[3]);
                }
                contacted = true;
            }
            catch (DownloadFailedException e)
            {
                Debug.WriteLine("Could not contact the server: " + e.Message);
            }

            // Runs whether or not the server answered, so when offline NeedUpdating works from the
            // stored dates.
            lastUpdate = PriceStorage.GetLastUpdate();
            MySelf.HasContactedServer = contacted;

            if (contacted)
            {
                // Handlers may download too. Their DownloadFailedException is logged here instead
                // of leaving StartUp.
                try
                {
                    MySelf.UpdatedFromServerEvent();
                }
                catch (DownloadFailedException e)
                {
                    Debug.WriteLine("Updating after the server contact failed: " + e.Message);
                }
            }
        }

        public static void ForceUpdate()
        {
            // A forced update is simply a new StartUp contact.
            StartUp();
        }

        public static bool NeedUpdating(Asset asset)
        {
            DateTime date;
            // True only for an asset that has an exchange whose server date is later than its last
            // sync. An exchange missing from lastUpdate never needs updating.
            return asset.Exchange != null && lastUpdate.TryGetValue(asset.Exchange, out date) && date > asset.LastSyncWithServer;
        }
        #endregion

        #region Quotes and prices
        public static void GetQuoteBatch(List<Asset> assets)
        {
            // Only assets with live updates turned on and stale data are included. When there are
            // none, no request is sent.
            List<Asset> old = assets.ToArray().Where(a => a.DoLiveUpdates && NeedUpdating(a)).ToList();
            if (old.Count == 0)
            {
                return;
            }

            // Example: IDs 5 and 9 give an ids value of 5,9.
            string ids = string.Join(",", old.Select(a => a.ID.ToString()).ToArray());
            foreach (string[] row in GetRows(string.Format(quotes_url, ids)))
            {
                int id = int.Parse(row[0]);
                // A returned row fills every requested asset with that ID. Rows for IDs that were
                // not requested change nothing.
                foreach (Asset asset in old.Where(a => a.ID == id))
                {
                    // FillAsset sets LastSyncWithServer from the row, so NeedUpdating stays false
                    // for this asset until its exchange's date passes that value.
                    FillAsset(asset, row);
                    PriceStorage.UpdateQuote(asset);
                }
            }
        }

        public static void GetQuote(Asset asset)
        {
            GetQuoteBatch(new List<Asset>() { asset });
        }

        /// <param name="newer">true: the prices after the asset's last one; false: the history before its first one</param>
        /// <param name="force">download the latest prices again, whatever the asset holds</param>
        public static void GetPrices(Asset asset, bool newer, bool force)
        {
            string url = string.Format(prices_url, asset.ID);
            List<DateTime> times = asset.OHLC.rTime;
            // Newer without force asks for rows after the last held time, and older asks for rows
            // before the first one. Newer with force, or an asset with no prices, sends no date
            // limit in the URL.
            if (newer && !force && times.Count > 0)
            {
                url += "&after=" + DateString(times.Last());
            }
            else if (!newer && times.Count > 0)
            {
                url += "&before=" + DateString(times.First());
            }

            OHLC ohlc = new OHLC();
            foreach (string[] row in GetRows(url))
            {
                // Column 4 goes first to OHLC.Add, then columns 1, 2, 3 and 5, with column 0
                // parsed as the date.
                ohlc.Add(ParseDouble(row[4]), ParseDouble(row[1]), ParseDouble(row[2]), ParseDouble(row[3]), ParseDouble(row[5]), ParseDate(row[0]));
            }
            Debug.WriteLine(string.Format("{0}: {1} prices downloaded", asset.Symbol, ohlc.Count));

            // LastHistoricalServerUpdateDate only moves forward, to the time of the last
            // downloaded row.
            if (ohlc.Count > 0 && ohlc.Time(ohlc.Count - 1) > asset.LastHistoricalServerUpdateDate)
            {
                asset.LastHistoricalServerUpdateDate = ohlc.Time(ohlc.Count - 1);
            }
            // The quote is saved even when no rows came back.
            PriceStorage.UpdateQuote(asset);
            PriceStorage.PlainAddHistorical(asset, ohlc);
        }
        #endregion

        #region Server answers
        /// <summary>
        /// Returns on the first download that succeeds, even a blank or database-error answer,
        /// which it marks in Status. Only thrown exceptions are retried.
        /// </summary>
        public static WebReturn LoopGetStringFromServer(string url)
        {
            string error = "";
            for (int i = 0; i < Tries; i++)
            {
                try
                {
                    using (Internet.WebDownload wc = Internet.CreateWC())
                    {
                        string answer = wc.DownloadString(url);
                        WebReturn webReturn = new WebReturn() { Return = answer, Status = WebStatus.OK };
                        // An answer of only whitespace counts as blank.
                        if (answer.Trim() == "")
                        {
                            webReturn.Status = WebStatus.ServerIsBlank;
                        }
                        else if (answer.StartsWith(DatabaseError))
                        {
                            webReturn.Status = WebStatus.ServerCannotContactDatabase;
                        }
                        return webReturn;
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                    Debug.WriteLine(string.Format("Try {0} of {1} failed: {2}", i + 1, url, error));
                    Thread.Sleep(RetryWait);
                }
            }
            // Reached after every try has thrown. Only the last error message is kept.
            throw new DownloadFailedException("Could not download " + url + ": " + error);
        }

        static List<string[]> GetRows(string url)
        {
            WebReturn webReturn = LoopGetStringFromServer(url);
            // Blank and database-error answers are treated as failures here, although
            // LoopGetStringFromServer returns them.
            if (webReturn.Status != WebStatus.OK)
            {
                throw new DownloadFailedException(string.Format("The server's answer to {0} was {1}", url, webReturn.Status));
            }
            return Rows(webReturn.Return);
        }

        static List<string[]> Rows(string answer)
        {
            // the first line holds the number of rows, so that an answer of no rows is not blank
            string[] lines = answer.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return lines.Skip(1).Select(l => l.Split('|')).ToList();
        }

        /// <summary>
        /// Rows: ID|Symbol|Exchange|Name|Sector|Industry|LastPrice|PreviousClose|Date|PE|EPS|DivYield|Shares|DPS|PEG|PTS|PTB
        /// </summary>
        public static List<Asset> AssetsFromServerResponse(string response)
        {
            // Each row becomes a new Asset with its ID from column 0. The status is not checked
            // here, so a blank response gives an empty list.
            List<Asset> assets = new List<Asset>();
            foreach (string[] row in Rows(response))
            {
                Asset asset = new Asset();
                asset.ID = int.Parse(row[0]);
                FillAsset(asset, row);
                assets.Add(asset);
            }
            return assets;
        }

        /// <summary>
        /// Reads columns 1 to 16 in the order listed above AssetsFromServerResponse. A row with
        /// fewer than 17 fields throws IndexOutOfRangeException.
        /// </summary>
        static void FillAsset(Asset asset, string[] row)
        {
            asset.Symbol = row[1];
            asset.Exchange = row[2];
            asset.Name = row[3];
            asset.Sector = row[4];
            asset.Industry = row[5];
            asset.LastPrice = ParseDouble(row[6]);
            asset.PreviousClose = ParseDouble(row[7]);
            asset.LastSyncWithServer = ParseDate(row[8]);
            asset.PE = ParseDouble(row[9]);
            asset.EPS = ParseDouble(row[10]);
            asset.DivYield = ParseDouble(row[11]);
            asset.Shares = ParseDouble(row[12]);
            asset.DPS = ParseDouble(row[13]);
            asset.PEG = ParseDouble(row[14]);
            asset.PTS = ParseDouble(row[15]);
            asset.PTB = ParseDouble(row[16]);
        }

        static double ParseDouble(string text)
        {
            // Uses the invariant culture so that 12.5 parses as twelve and a half under any
            // machine locale, never as 125.
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        static DateTime ParseDate(string text)
        {
            // Dates must be exactly yyyy-MM-dd. Any other layout throws a FormatException.
            return DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        static string DateString(DateTime date)
        {
            // Same layout as ParseDate, so a date sent back in a URL matches the form the server
            // sends.
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
        #endregion
    }

    /// <summary>
    /// OK, a blank answer, or an answer that starts with the database error text.
    /// </summary>
    public enum WebStatus { OK, ServerIsBlank, ServerCannotContactDatabase }

    /// <summary>
    /// The raw text of a download and the status LoopGetStringFromServer gave it.
    /// </summary>
    public class WebReturn
    {
        public string Return;
        public WebStatus Status;
    }
}
