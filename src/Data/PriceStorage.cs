/*
 * Persists assets, their daily price history, stock splits and last-update timestamps in a SQL
 * Server Compact database through the Database helper. StartUp has to run first: it checks the
 * connection and brings the schema to the version3 layout. Each asset is a row in Asset, keyed by
 * ID and unique by Symbol and Exchange, plus its own table named Symbol_Exchange with one row per
 * date. That table is created the first time UpdateQuote inserts the asset. GetHistorical reads it
 * into the asset's OHLC series in date order and then scales prices before each stored split date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Data.SqlServerCe;
using ChartSellaVik.Helper;


namespace ChartSellaVik.Data
{
    public class PriceStorage
    {
        public static void StartUp()
        {            
            // Every later step issues SQL, so a missing connection stops start-up with an
            // exception.
            if (!Database.IsConnected)
            {
                throw new Exception("Database not functioning");
            }

            // drop all old tables and create new ones
            if (!Database.TableExists("version3"))
            {
                // Without a version2 marker the whole database is recreated. With one, only the
                // marker and the Asset table are dropped, so Asset is rebuilt below with the
                // current columns while the per-asset price tables are kept.
                if (!Database.TableExists("version2"))
                {
                    // tables are completely new with no remenents of old tables, wipe it clean
                    Database.DeleteDatabase();
                    Database.CreateDatabase();
                }
                else
                {
                    // drop version2 designatoin table and the old Asset table
                    Database.ExecuteNonQuery("DROP TABLE version2");
                    Database.ExecuteNonQuery("DROP TABLE Asset");
                }
                Database.ExecuteNonQuery("create table version3 (ID INT NOT NULL PRIMARY KEY);");
            }

            if (!Database.TableExists("Asset"))
            {
                // ServerUpdateDate and LastHistoricalServerUpdateDate are NOT NULL, which is why
                // UpdateQuote always supplies both dates as parameters.
                Database.ExecuteNonQuery("create table Asset (ID INT NOT NULL PRIMARY KEY, Symbol nvarchar (10) NOT NULL, Exchange nvarchar (50) NOT NULL, Name nvarchar (100), LastPrice float, PreviousClose float, ServerUpdateDate DateTime not null, LastHistoricalServerUpdateDate DateTime not null, Sector nvarchar (100) NOT NULL, Industry nvarchar (200) NOT NULL, PE float, EPS float, DivYield float, Shares bigint, DPS float, PEG float, PTS float, PTB float );");
                // The unique index rejects a second asset row with the same Symbol and Exchange
                // pair, even under a different ID.
                Database.ExecuteNonQuery("CREATE UNIQUE INDEX un ON Asset (Symbol, Exchange);");
            }            
            if (!Database.TableExists("LastUpdate"))
            {
                // Type is the primary key, so each type holds a single date; UpdateLastUpdate
                // replaces it with a delete followed by an insert.
                Database.ExecuteNonQuery("create table LastUpdate (Type nvarchar(10) NOT NULL PRIMARY KEY, Date datetime not null );");
            }
            if (!Database.TableExists("Splits"))
            {
                Database.ExecuteNonQuery("create table Splits (Exchange nvarchar(10) NOT NULL, Symbol nvarchar(10) NOT NULL, Date datetime NOT NULL, Ratio nvarchar(5) NOT NULL );");
                // With this unique index, a second split for the same exchange, symbol and date
                // makes the insert in InsertSplit fail, and that error is swallowed there.
                Database.ExecuteNonQuery("CREATE UNIQUE INDEX prim ON Splits (Exchange, Symbol, Date);");
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null is returned unchanged.
        /// </summary>
        static string Sanitize(string input)
        {
            if (input == null)
                return input;
            input = System.Text.RegularExpressions.Regex.Replace(input, "'", "''");
            return input;
        }

        /// <summary>
        /// Quotes a table or constraint name in square brackets, doubling any closing bracket so
        /// the name stays one identifier, e.g. A]B becomes [A]]B].
        /// </summary>
        static string Bracket(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Name of the asset's own price table, e.g. symbol ABC on exchange XYZ gives [ABC_XYZ].
        /// </summary>
        static string HistoricalTable(Asset asset)
        {
            return Bracket(asset.Symbol + "_" + asset.Exchange);
        }
        /// <summary>
        /// Removes the asset row and drops its price table. Each step has its own empty catch, so a
        /// failure in the first still lets the second run, and neither failure reaches the caller.
        /// </summary>
        public static void DeleteAsset(Asset asset)
        {
            try
            {
                Database.ExecuteNonQuery(string.Format("Delete from  Asset where ID = {0};", asset.ID));
            } catch { }
            try
            {
                Database.ExecuteNonQuery(string.Format("Drop Table {0};", HistoricalTable(asset)));

            }
            catch { }
        }
        /// <summary>
        /// Writes the Symbol of every Asset row to the debug output.
        /// </summary>
        public static void DumpAssetTable()
        {
            SqlCeResultSet result = Database.GetResult("Select * from Asset");
            if (result.HasRows)
            {
                while (result.Read())
                {
                    int symbol = result.GetOrdinal("Symbol");
                    Debug.WriteLine(result.GetString(symbol));
                }
            }
            result.Close();
        }

        /// <summary>
        /// Returns true when an Asset row with this ID exists; the result set is closed before
        /// returning.
        /// </summary>
        public static bool AssetExists(int ID)
        {
            SqlCeResultSet result = Database.GetResult( string.Format("SELECT * FROM Asset where ID = '{0}'", ID));
            bool exists = result.HasRows;
            result.Close();
            return exists;
        }
        /// <summary>
        /// Throws when the last price or the previous close is NaN. UpdateQuote calls this first,
        /// so such an asset is only logged as an error and never written.
        /// </summary>
        public static void AssetSanityCheck(Asset asset)
        {
            if (double.IsNaN(asset.LastPrice) || double.IsNaN(asset.PreviousClose) || double.IsNaN(asset.ID))
                throw new Exception("Asset is not valid. Sorry.");
        }
        /// <summary>
        /// Builds a map from each LastUpdate Type to its Date. Any failure is swallowed and the
        /// entries read up to that point are returned, so callers may get an empty map.
        /// </summary>
        public static Dictionary<string, DateTime> GetLastUpdate()
        {
            Dictionary<string, DateTime> dic = new Dictionary<string, DateTime>();
            try
            {
                SqlCeResultSet result = Database.GetResult( "SELECT * FROM LastUpdate");
             
                if (result.HasRows)
                {
                    int Type = result.GetOrdinal("Type");
                    int Date = result.GetOrdinal("Date");
                    
                    while (result.Read())
                    {
                        dic.Add(result.GetString(Type), result.GetDateTime(Date));
                    }
                }
                result.Close();
            }
            catch { }
            return dic;
        }
        public static void UpdateLastUpdate(Dictionary<string, DateTime> dic)
        {
            Database.Query q = new Database.Query();
            int cnt = 0;
            try
            {
                // Each key is written as a delete followed by an insert, replacing any earlier
                // date for that type. The date goes in as a parameter, while the key is embedded
                // as quoted text.
                foreach (KeyValuePair<string, DateTime> kp in dic)
                {
                    q = new Database.Query();
                    q.SQL = string.Format("DELETE FROM LastUpdate where Type = '{0}';", Sanitize(kp.Key));
                    q.ExecuteNonQuery();
                    q = new Database.Query();
                    q.SQL = string.Format("INSERT INTO LastUpdate (Type, Date) Values ('{0}', ?);", Sanitize(kp.Key));
                    q.AddTimeParam("Date", kp.Value);
                    q.ExecuteNonQuery();
                    cnt++;
                }


            }
            catch (Exception e)
            {
                // Logs the last statement built, which is the one that failed, and then rethrows
                // to the caller.
                Debug.WriteLine("Exception: " + e.Message + " With query: " + q.SQL);
                throw;
            }
            
            Debug.WriteLine("PriceStorage.UpdateLastUpdate: total: " + dic.Count + " inserted: " + cnt);
        }
        public static DateTime GetLatestKnownSplitDate()
        {
            // max over Splits yields one row even when the table is empty. Its value is then NULL,
            // reading it as a date throws, and MinValue is returned from the catch. The finally
            // block closes the result on every path out of the try.
            SqlCeResultSet result = Database.GetResult("SELECT max(Date) Date FROM Splits");
            if (result.HasRows)
            {
                int Date = result.GetOrdinal("Date");
                result.ReadFirst();
                try
                {
                    return result.GetDateTime(Date);
                }
                catch { return DateTime.MinValue; }
                finally { result.Close(); }
            }
            result.Close();
            return DateTime.MinValue;
           

        }
        public static void InsertSplit(string Exchange, string Code, DateTime Date, string Ratio)  // this must not throw
        {
            Database.Query q = new Database.Query();
            
            try
            {
                // Ratio is stored as text and parsed later by GetSplit. Any failure here, such as
                // a duplicate exchange, symbol and date, is swallowed.
                q.SQL = string.Format("INSERT INTO Splits (Exchange, Symbol, Date, Ratio) VALUES ('{0}', '{1}', ?, '{2}');", Sanitize(Exchange), Sanitize(Code), Sanitize(Ratio));
                q.AddTimeParam("Date", Date);
                q.ExecuteNonQuery();
            } catch(Exception ){ }
           
        }

        /// <summary>
        /// Returns split factors by date for one symbol and exchange. A ratio text of the form a-b
        /// gives the factor b / a, e.g. 2-1 gives 0.5. Ratios without exactly one dash, or that
        /// fail to parse, are skipped row by row; any other failure returns what was read so far.
        /// </summary>
        public static Dictionary<DateTime, double> GetSplit(string symbol, string exchange)
        {
            Dictionary<DateTime, double> dic = new Dictionary<DateTime, double>();
            try
            {
                SqlCeResultSet result = Database.GetResult(string.Format("SELECT * FROM Splits where symbol='{0}' and Exchange='{1}'", Sanitize(symbol), Sanitize(exchange)) );

                if (result.HasRows)
                {
                   
                    int Date = result.GetOrdinal("Date");
                    int Ratio = result.GetOrdinal("Ratio");

                    while (result.Read())
                    {
                        try
                        {
                            DateTime key = result.GetDateTime(Date);
                            string[] tok = result.GetString(Ratio).Split('-');
                            if (tok.Length != 2)
                                continue;
                            double value = double.Parse(tok[1]) / double.Parse(tok[0]);
                            dic.Add(key, value);
                        }
                        catch { }
                    }
                }
                result.Close();
            }
            catch { }
            return dic;
        }
        
        /// <summary>
        /// Writes the asset's quote and fundamentals: an INSERT when no row has its ID, otherwise
        /// an UPDATE by ID that leaves Name and Exchange unchanged. Numbers are formatted with the
        /// invariant culture, so decimals always use a dot inside the SQL. The two dates are passed
        /// as parameters in the order of the ? placeholders. Any error, including a failed sanity
        /// check, is only written to the debug output.
        /// </summary>
        public static void UpdateQuote( Asset asset)
        {
            Debug.WriteLine(string.Format("PriceStorage.UpdateQuote({0}): Starting", asset.Symbol));
            Database.Query q = new Database.Query();
            try
            {
                AssetSanityCheck(asset);
                bool exists = AssetExists(asset.ID);

                if (!exists)
                {
                    q.SQL = string.Format(CultureInfo.InvariantCulture, "INSERT INTO Asset(ID, Symbol, Name, Exchange, LastPrice, PreviousClose, ServerUpdateDate, LastHistoricalServerUpdateDate, Sector, Industry, PE, EPS, DivYield, Shares, DPS, PEG, PTS, PTB) VALUES ({0} , '{1}', '{2}', '{3}', {4}, {5},?,?, '{6}', '{7}', {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15});",
                        asset.ID, Sanitize(asset.Symbol),
                            Sanitize(asset.Name), Sanitize(asset.Exchange),
                            asset.LastPrice, asset.PreviousClose,
                            Sanitize(asset.Sector), Sanitize(asset.Industry), asset.PE, asset.EPS, asset.DivYield, asset.Shares,
                            asset.DPS, asset.PEG, asset.PTS, asset.PTB
                            );
                    q.AddTimeParam("ServerUpdateDate", asset.LastSyncWithServer);
                    q.AddTimeParam("LastHistoricalServerUpdateDate", asset.LastHistoricalServerUpdateDate);
                }
                else
                {
                    q.SQL = string.Format(CultureInfo.InvariantCulture,
                            "UPDATE Asset Set \r\n" +
                            "Symbol='{0}', \r\n" +
                            "LastPrice={1}, \r\n" +
                            "PreviousClose={2}, \r\n" +
                            "Sector = '{3}',\r\n" +
                            "Industry = '{4}',\r\n" +
                            "PE = {5},\r\n" +
                            "EPS = {6},\r\n" +
                            "DivYield = {7},\r\n" +
                            "Shares = {8},\r\n" +
                            "DPS = {9},\r\n" +
                            "PEG = {10},\r\n" +
                            "PTS = {11},\r\n" +
                            "PTB = {12},\r\n" +
                            "ServerUpdateDate=?, \r\n" +
                            "LastHistoricalServerUpdateDate=? \r\n" +
                            "Where ID={13}",
                            Sanitize(asset.Symbol),
                            asset.LastPrice,
                             asset.PreviousClose,
                            Sanitize(asset.Sector), Sanitize(asset.Industry), asset.PE, asset.EPS, asset.DivYield, asset.Shares,
                            asset.DPS, asset.PEG, asset.PTS, asset.PTB, 
                            asset.ID
                            );
                     q.AddTimeParam("ServerUpdateDate", asset.LastSyncWithServer);
                    q.AddTimeParam("LastHistoricalServerUpdateDate", asset.LastHistoricalServerUpdateDate);
                }
                q.ExecuteNonQuery();


                // The price table is created only once the insert has gone through, since an
                // exception above jumps straight to the catch and skips this step.
                if (!exists)
                {
                    // create a dynamic historical table
                   
                    AddHistoricalTable(asset);

                }


            }
            catch (Exception e)
            {
                Debug.WriteLine(string.Format("PriceStorage.UpdateQuote({0}, {1}, {2}): Error: {3} From Query: {4}",
                    asset.ID, asset.Symbol, asset.Exchange, e.Message, q));
            }
        }

        /// <summary>
        /// Loads the Asset row with the asset's ID into its fields and returns true. When no row
        /// matches, the asset is left untouched and false is returned. Column ordinals are looked
        /// up before ReadFirst moves to the row.
        /// </summary>
        public static bool GetQuote(Asset asset )
        {
            SqlCeResultSet result = Database.GetResult( string.Format("SELECT * FROM Asset Where ID={0}", asset.ID));
            if (result.HasRows)
            {
                int ID = result.GetOrdinal("ID"); 
                int Symbol = result.GetOrdinal("Symbol");
                int Name = result.GetOrdinal("Name");
                int Exchange = result.GetOrdinal("Exchange");
                int LastPrice = result.GetOrdinal("LastPrice");
                int PreviousClose = result.GetOrdinal("PreviousClose");
                int ServerUpdateDate = result.GetOrdinal("ServerUpdateDate");
                int LastHistoricalServerUpdateDate = result.GetOrdinal("LastHistoricalServerUpdateDate");

                result.ReadFirst(); // should only be one row

                asset.ID = result.GetInt32(ID);
                asset.Symbol = result.GetString(Symbol);
                asset.Name = result.GetString(Name);
                asset.Exchange = result.GetString(Exchange);
                asset.LastPrice = result.GetDouble(LastPrice);
                asset.PreviousClose = result.GetDouble(PreviousClose);
                asset.LastSyncWithServer = result.GetDateTime(ServerUpdateDate);
                asset.LastHistoricalServerUpdateDate = result.GetDateTime(LastHistoricalServerUpdateDate);
                 asset.Sector = result.GetString(result.GetOrdinal("Sector"));
                asset.Industry = result.GetString(result.GetOrdinal("Industry"));
                asset.PE = result.GetDouble(result.GetOrdinal("PE"));
                asset.EPS = result.GetDouble(result.GetOrdinal("EPS"));
                asset.DivYield = result.GetDouble(result.GetOrdinal("DivYield"));
                asset.Shares = result.GetInt64(result.GetOrdinal("Shares"));
                asset.DPS = result.GetDouble(result.GetOrdinal("DPS"));
                asset.PEG = result.GetDouble(result.GetOrdinal("PEG"));
                asset.PTS = result.GetDouble(result.GetOrdinal("PTS"));
                asset.PTB = result.GetDouble(result.GetOrdinal("PTB"));
                result.Close();
                return true;
                

            }
            else
            {
                result.Close();
                return false;
            }
        }

        /// <summary>
        /// Replaces the asset's OHLC series with the rows of its price table in ascending date
        /// order, then applies stored splits. Does nothing when no Asset row has this ID.
        /// </summary>
        public static void GetHistorical( Asset asset )
        {
            if (!AssetExists(asset.ID))
                return;
            try
            {
                SqlCeResultSet result = Database.GetResult( string.Format("SELECT * FROM {0} ORDER BY D ASC", HistoricalTable(asset)));

                // OHLC is cleared only when the table has rows, so an empty table leaves the
                // series already in memory in place. Read errors are logged, and the split step
                // still runs.
                if (result.HasRows)
                {
                    asset.OHLC.Clear();

                    int D = result.GetOrdinal("D");
                    int O = result.GetOrdinal("O");
                    int H = result.GetOrdinal("H");
                    int L = result.GetOrdinal("L");
                    int C = result.GetOrdinal("C");
                    int V = result.GetOrdinal("V");

                    while (result.Read())
                    {
                        // Add takes close, open, high, low, volume and date in that order, which
                        // differs from the column order of the table.
                        asset.OHLC.Add(result.GetDouble(C),result.GetDouble(O),result.GetDouble(H),result.GetDouble(L),result.GetDouble(V),result.GetDateTime(D));
                       

                    }

                    
                }
                result.Close();
            }
            catch(Exception e){
                Debug.WriteLine(e.Message);
                    }

            // Each bar dated strictly before a split's date has its open, high, low and close
            // multiplied by that split's factor; volume is not changed. With factors 0.5 and 0.25
            // on two later dates, a close of 100 before both becomes 12.5.
            Dictionary<DateTime, double> splits = GetSplit(asset.Symbol, asset.Exchange);
            foreach (KeyValuePair<DateTime, double> kp in splits)
            {
                for (int i = 0; i < asset.OHLC.Count; i++)
                {
                    if (asset.OHLC.Time(i) < kp.Key)
                    {
                        asset.OHLC.rClose[i] *= kp.Value;
                        asset.OHLC.rHigh[i] *= kp.Value;
                        asset.OHLC.rOpen[i] *= kp.Value;
                        asset.OHLC.rLow[i] *= kp.Value;
                    }

                }
            }
            asset.OHLC.RefreshPeriod();
        }
        /// <summary>
        /// Stores one bar in the asset's price table. The date is the primary key, so a second bar
        /// for the same date fails with a duplicate-value error and is written as an UPDATE of that
        /// row instead. Other database errors are rethrown, while a failing UPDATE is ignored.
        /// </summary>
        public static void AddHistoricalToDatabase(Asset asset, double Open, double Close, double High, double Low, double Volume, DateTime Date)
        {
            Database.Query q = new Database.Query();
            q.SQL = string.Format(CultureInfo.InvariantCulture, "INSERT INTO {0}(D, O, H, L, C, V) VALUES (?, {1}, {2}, {3}, {4}, {5}) ;", HistoricalTable(asset), Open, High, Low, Close, Volume);
            q.AddTimeParam("D", Date);
            try
            {
                q.ExecuteNonQuery();
            } catch(SqlCeException e) {
                if (!e.Message.StartsWith("A duplicate value"))
                    throw;
                // update the existing price 
                try
                {
                    q = new Database.Query();
                    q.SQL = string.Format(CultureInfo.InvariantCulture, "UPDATE {0} set O={1}, H={2}, L={3}, C={4}, V={5} where D=?;",
                        HistoricalTable(asset), Open, High, Low, Close, Volume);
                    q.AddTimeParam("D", Date);
                    q.ExecuteNonQuery();
                }
                catch { }
            }
        }

        /// <summary>
        /// Creates the asset's price table with the date D as primary key, under the constraint
        /// name Symbol_Exchange_pk. Any error, such as the table already existing, is ignored.
        /// </summary>
        static void AddHistoricalTable(Asset asset)
        {
            try
            {
                Database.ExecuteNonQuery(string.Format("create table {0} (D DateTime not null,  CONSTRAINT {1} PRIMARY KEY (D),O float not null, H float not null, L float not null, C float not null, V float)",
                    HistoricalTable(asset), Bracket(asset.Symbol + "_" + asset.Exchange + "_pk")));
            }
            catch { }

        }

        /// <summary>
        /// Writes every bar of ohlc to the asset's price table, updating rows whose date already
        /// exists. It then reloads the asset's series from the table so it holds the stored,
        /// split-adjusted data.
        /// </summary>
        public static void PlainAddHistorical( Asset asset , OHLC ohlc)
        {
            for (int i = 0; i < ohlc.Count; i++)
            {
                AddHistoricalToDatabase(asset, ohlc.Open(i), ohlc.Close(i), ohlc.High(i), ohlc.Low(i), ohlc.Volumn(i), ohlc.Time(i));
            }
            GetHistorical( asset );
        }
    }
}
