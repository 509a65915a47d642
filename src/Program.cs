/*
 * Static application host that runs the start-up and shutdown sequence and holds the list of open
 * assets. StartUp upgrades settings, checks registration and sets up internet access, repeating a
 * proxy login dialog while authentication is required. It then prepares the data folder, storage
 * and server link, reloads the previous session's assets from a per-install session file, and
 * starts quote, usage and update checks on a background thread. ShutDown stops threads before
 * saving the session and settings. The price and quote loaders try local storage first and the
 * server second, and skip assets that are not updated live.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using ChartSellaVik.GUI;
using ChartSellaVik.Data;
using ChartSellaVik.Helper;
using ChartSellaVik.legal;
using ChartSellaVik.Data.Indicator;
using System.Diagnostics;
using Debug = ChartSellaVik.Helper.Debug;
namespace ChartSellaVik
{
    public class Program
    {
        #region Definitions
        /// <summary>
        /// Per-user application data folder with a trailing slash. Paths below are built by plain
        /// concatenation, so they rely on that slash.
        /// </summary>
        public static string AppFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SellaVik") + "/";
        public static string DisplayName = "Chart SellaVik" + '\u2122';
        public static string AssemblyName = "Chart SellaVik";
        /// <summary>
        /// IDs of the assets open in the last session. This stays an empty array if no session file
        /// can be read.
        /// </summary>
        static int[] lastassets = new int[] { };

        public static string children_url = "http://www.vendor.example/wp-content/plugins/payments/cchildren.php";
        public static string registration_url = "http://www.vendor.example/wp-content/plugins/payments/register.php";
        #endregion
        #region main
        static List<Asset> assetlist = new List<Asset>();
        public static List<Asset> AssetList
        {
            get
            {
                return assetlist;
            }
        }

        public static bool IsFirstRun
        {
            get
            {
                return Properties.Settings.Default.FirstRun1;
            }
            set
            {
                Properties.Settings.Default.FirstRun1 = value;
            }
        }

        /// <summary>
        /// This default path is replaced in StartUp by one built from the stored session name.
        /// </summary>
        static string sessionFile = AppFilePath + "\\session.dat";
        #endregion

        public static void StartUp()
        {
            Debug.WriteLine("Hello!");
            Debug.WriteLine("FULL VERSION");
            
            //Upgrade settings
            if (Properties.Settings.Default.UpgradeSettings)
            {
                // Copies values from the previous settings store into the current one. The flag is
                // cleared so this runs only once after an upgrade.
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeSettings = false;
            }

            //Look for previous registration whether it's legit
            legal.Registration.CheckRegistration();

            //Upgrade internet settings
            Internet.Setup();
            // Shows the proxy login dialog again until the connection stops asking for
            // credentials. No network calls below are made before that.
            while (Internet.RequireAuthentication())
            {
                new ProxyAuthenticate().ShowDialog();
            }
           

            
            Debug.WriteLine("App File Path: " + AppFilePath);
            Debug.WriteLine("Version: " + CurrentVersion());
            //Make our session file for archiving
            if (Properties.Settings.Default.SessionName == "")
            {
                // The name is "s" followed by the current time's hash and a random number from 0
                // to 9999. It is saved at once so later runs reuse the same session file.
                Properties.Settings.Default.SessionName = "s" + DateTime.Now.GetHashCode() + (new Random()).Next(10000).ToString();
                SaveSettings();
            }
            sessionFile = AppFilePath + Properties.Settings.Default.SessionName + "_session.dat";


            // The folder must exist before the database, price storage and session file are used.
            EnsureDataPath();
            //Try to load up a database
            Database.StartUp();
            PriceStorage.StartUp();

            //Now get the dates that all the databases are up to-date as and the
            //server connection is functional if we need to
            SellaVik.MySelf.UpdatedFromServerEvent += OnUpdatedFromServer;
            SellaVik.StartUp();

            LoadLastSession();
            // Quote, usage and update requests run on a managed background thread so start-up is
            // not blocked by the network.
            ThreadManager.RunThread(StartUpServerTalk);
            
            
        }
        public static void ShutDown()
        {
            Helper.Updater.CancelUpdating();
            // Threads are stopped before the session is saved and the database closed, so no
            // background work touches them during shutdown.
            ThreadManager.AbortAllThreads();
            SaveSession();
            Database.Shutdown();
            if (IsFirstRun)
            {
                IsFirstRun = false;
            }

            // Saved last so the cleared first-run flag is also stored.
            SaveSettings();
        }
        
        public static void SaveSettings()
        {
            Properties.Settings.Default.Save();
        }


        public static void LoadLastSession()
        {
            //lastassets
            try
            {
                if (File.Exists(sessionFile))
                {
                    // Any read or cast failure is ignored, and the previous array is kept.
                    lastassets = (int[])ObjectCopy.FromFile(sessionFile);
                }
            }
            catch
            {
            }
            // Removes duplicate IDs while keeping the first occurrence in order. For example, 5,
            // 3, 5, 7 becomes 5, 3, 7.
            List<int> newlastassets = new List<int>();
            foreach (int i in lastassets)
            {
                if (newlastassets.IndexOf(i) == -1)
                {
                    newlastassets.Add(i);
                }
            }
            lastassets = newlastassets.ToArray();
            foreach (int id in lastassets)
            {
                Asset asset = new Asset();
                asset.ID = id;
                // Fills the new asset from local storage by ID. Only assets that come back with an
                // exchange are added, so IDs unknown to storage are dropped.
                PriceStorage.GetQuote(asset);
                if (asset.Exchange != null)
                {
                    assetlist.Add(asset);
                }
            }
        }
        static void SaveSession()
        {
            //If there's actually assets in there
            if (AssetList.Count > 0)
            {
                lastassets = new int[AssetList.Count];
                for (int i = 0; i < AssetList.Count; i++)
                {
                    lastassets[i] = AssetList[i].ID;
                }
                ObjectCopy.ToFile(sessionFile, lastassets);
            }
        }


        public static bool SymbolInList(string symbol)
        {
            foreach (Asset a in AssetList)
            {
                if (a.Symbol == symbol)
                {
                    return true;
                }
            }
            return false;
        }

        public static void LoadCurrentQuotes()
        {
            SellaVik.GetQuoteBatch(assetlist);
          
        }
        /// <summary>
        /// Fills an asset's bars in stages. Local storage is used when there are no bars, the quote
        /// is refreshed when it is old, and the server is asked for prices when bars are still
        /// missing or the last bar is older than the last server sync. Assets not updated live,
        /// such as ones loaded from CSV, are left unchanged.
        /// </summary>
        public static void LoadPrices(Asset asset, bool force = false)
        {
            Debug.WriteLine("Starting");
            if (!asset.DoLiveUpdates)
            {
                return;
            }
            if (asset.OHLC.Count == 0)
            {
                Debug.WriteLine("Trying Database");
                PriceStorage.GetHistorical(asset);
            }

            if (asset.IsQuoteUpdateOld)
            {
                Debug.WriteLine("Updating Quote");
                GetQuote(asset);
            }

            // Count is checked first so Last() is never called on an empty time list.
            if (asset.OHLC.Count == 0 || asset.OHLC.vTime.Last() < asset.LastSyncWithServer)
            {
                Debug.WriteLine("Getting Prices");
                SellaVik.GetPrices(asset,true, force);
            }
            Debug.WriteLine("Number of historical: " + asset.OHLC.Count);
        }

        public static void LoadMorePrices(Asset asset)
        {
            if (!asset.DoLiveUpdates)
            {
                return;
            }
            //We can load more prices for assets that don't have any
            //prices locally by downloading from server
            if (asset.OHLC.Count == 0)
            {
                PriceStorage.GetHistorical(asset);
            }
            // Any failure of the server call is turned into DownloadFailedException, so callers
            // only need to catch that type.
            try
            {
                SellaVik.GetPrices(asset, false, false);
            }
            catch
            {
                throw new SellaVik.DownloadFailedException("Program.LoadMorePrices: Something's wrong...");
            }

        }
        public static void GetQuote(Asset asset)
        {
            // Does nothing for offline assets or quotes that are still fresh. Otherwise the stored
            // quote is loaded first and then the server quote.
            if (!asset.DoLiveUpdates || !asset.IsQuoteUpdateOld)
            {
                return;
            }
             
            PriceStorage.GetQuote(asset);
            SellaVik.GetQuote(asset);
        }


        /// <summary>
        /// Matches by ID and returns the instance already in the list, or null when the asset is
        /// not open.
        /// </summary>
        public static Asset AlreadyGot(Asset asset)
        {
            foreach (Asset a in AssetList)
            {
                if (asset.ID == a.ID)
                {
                    return a;
                }
            }
            return null;
        }

        public static int CountOccurences(string Symbol)
        {
            int i = 0;
            foreach (Asset asset in AssetList)
            {
                if (asset.Symbol == Symbol)
                {
                    i++;
                }
            }
            return i;
        }
        /// <summary>
        /// Builds an offline asset from a CSV file of bars. It throws when the file yields no bars,
        /// and takes the last close as the current price. Example: "ABCDEFGH.csv" gives the name
        /// "ABCDEFGH" and the symbol "ABCDEF", the first six characters.
        /// </summary>
        public static Asset AssetFromCSV(string file)
        {
            Asset a = new Asset();
            // Live updates are off, so LoadPrices, LoadMorePrices and GetQuote return without
            // touching this asset.
            a.DoLiveUpdates = false;
            OHLC ohlc = OHLC.FromFile(file);
            if (ohlc.Count == 0)
            {
                throw new Exception("Could not find any data at the file.");
            }
            a.OHLC = ohlc;
            a.LastPrice = ohlc.Close(ohlc.Count - 1);
            a.Exchange = "";
            a.Sector = "";
            a.Industry = "";
            FileInfo f = new FileInfo(file);
            string n = f.Name.Replace(".csv", "");
            
            a.Name = n;
            a.Symbol = n.Substring(0, Math.Min(6, n.Length));
            return a;
        }

        static void EnsureDataPath()
        {
            if (!Directory.Exists(AppFilePath))
            {
                Directory.CreateDirectory(AppFilePath);
            }

        }

        public static string CurrentVersion()
        {
            // A network-deployed install reports its deployment version. Any other run reports
            // "DEBUG", and that value is also sent in the usage query.
            if(System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                return System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            }
            else
            {
                return "DEBUG";
            }
        }

        /// <summary>
        /// Sends the registration key and version to the server and stores a numeric reply with the
        /// time of the update. Empty or non-numeric replies leave the settings unchanged, and every
        /// exception is only logged.
        /// </summary>
        public static void GetChildren()
        {
            Internet.WebDownload wc = Internet.CreateWC();
            try
            {
                string r = wc.DownloadString(children_url+"?key="+legal.Registration.RegistrationKey+"&version="+Program.CurrentVersion());
                Debug.WriteLine("OK");
                if (r != "")
                {
                    Debug.WriteLine("Response: " + r);

                    int ans = Properties.Settings.Default.children_count;
                    if (int.TryParse(r, out ans))
                    {
                        Properties.Settings.Default.children_count = ans;
                        Properties.Settings.Default.last_children_update = DateTime.Now;
                        SaveSettings();
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("There was an error: "+ex.Message);
            }
            
        }

        public static void OpenAppFolder()
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = "explorer.exe";
            psi.Arguments = AppFilePath;
            Process.Start(psi);
        }

        public static void OnUpdatedFromServer()
        {
            Debug.WriteLine("Got latest dates from server");
            Debug.WriteLine("Updating quotes");
            LoadCurrentQuotes();
           
        }

        /// <summary>
        /// Runs on the background thread started by StartUp. Only download failures are caught, and
        /// they are reported through DownloadErrorEvent. Other exceptions are not caught here.
        /// </summary>
        public static void StartUpServerTalk()
        {
            try
            {
                LoadCurrentQuotes();
                GetChildren();
                Helper.Updater.CheckForUpdate();
                
            }
            catch (SellaVik.DownloadFailedException)
            {
                downloadError();
            }
        }

        public delegate void DownloadErrorEventHandler();
        /// <summary>
        /// Starts as an empty delegate so it can be invoked without a null check even when nobody
        /// has subscribed.
        /// </summary>
        private static DownloadErrorEventHandler downloadError = delegate  { ; };
        public static event DownloadErrorEventHandler DownloadErrorEvent
        {
            add
            {
                // Lock-free subscribe: a combined delegate is built from the current value and
                // stored only if the field has not changed meanwhile. Otherwise the loop retries
                // with the new value, so concurrent subscribers are not lost.
                DownloadErrorEventHandler handler = downloadError;
                DownloadErrorEventHandler d;
                do
                {
                    d = handler;
                    handler = Interlocked.CompareExchange(
                        ref downloadError, (DownloadErrorEventHandler)Delegate.Combine(d, value), d);
                } while (handler != d);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove, so unsubscribing on another
                // thread cannot overwrite a concurrent change.
                DownloadErrorEventHandler handler = downloadError;
                DownloadErrorEventHandler d;
                do
                {
                    d = handler;
                    handler = Interlocked.CompareExchange(
                        ref downloadError, (DownloadErrorEventHandler)Delegate.Remove(d, value), d);
                } while (handler != d);
            }
        }
       



    }
}
