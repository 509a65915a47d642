// Stand-in for the vendor's servers: the data server www.search-service.example (search, quotes,
// prices, last-update dates, splits) and www.vendor.example (children count; registration, which
// always refuses: no key is ever valid). It listens on the loopback address only and serves as the
// HTTP proxy for those host names, answering from its data files in vendor-data/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ChartSellaVik.Stubs
{
    public class VendorServer
    {
        #region Definitions
        const string DataServer = "www.search-service.example/data/access/";
        const string Vendor = "www.vendor.example/wp-content/plugins/payments/";
        const string DatabaseError = "DATABASE ERROR";
        /// <summary>The number of prices a download holds unless it asks for those after a date.</summary>
        const int Window = 200;

        TcpListener listener;
        string dataPath;

        public int Port { get; private set; }
        #endregion

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            VendorServer server = new VendorServer(args.Length > 1 ? args[1] : null);
            server.Start(port);
            Console.WriteLine("Vendor-server stand-in: proxy at http://127.0.0.1:{0}/ serving {1}", server.Port, server.dataPath);
            Thread.Sleep(Timeout.Infinite);
        }

        public VendorServer(string dataPath = null)
        {
            this.dataPath = dataPath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vendor-data");
        }

        /// <summary>Listens on 127.0.0.1 at the port (0: a free one) and returns the port.</summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Listen) { IsBackground = true, Name = "VendorServer" }.Start();
            return Port;
        }

        public void Stop()
        {
            listener.Stop();
        }

        #region HTTP
        void Listen()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] request = reader.ReadLine().Split(' ');
                    string host = "", line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                        if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                        {
                            host = line.Substring(5).Trim();
                        }
                    }
                    // a proxy is asked for the whole address; a plain request names its host apart
                    Uri uri = new Uri(request[1].StartsWith("/") ? "http://" + host + request[1] : request[1]);

                    string status = "200 OK";
                    string body = Answer(uri.Host + uri.AbsolutePath, Query(uri.Query));
                    if (body == null)
                    {
                        status = "404 Not Found";
                        body = "Not Found";
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    byte[] head = Encoding.ASCII.GetBytes(string.Format(
                        "HTTP/1.1 {0}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
                        status, bytes.Length));
                    stream.Write(head, 0, head.Length);
                    stream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception e)
                {
                    Console.WriteLine("VendorServer: " + e.Message);
                }
            }
        }

        static Dictionary<string, string> Query(string query)
        {
            Dictionary<string, string> q = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // as PHP's $_GET reads it: a plus is a space
                string[] kv = pair.Replace('+', ' ').Split(new char[] { '=' }, 2);
                q[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
            }
            return q;
        }
        #endregion

        #region Answers
        /// <summary>The answer to a path, null if there's no such page. A missing or malformed parameter gets a blank answer.</summary>
        string Answer(string path, Dictionary<string, string> q)
        {
            try
            {
                switch (path)
                {
                    case DataServer + "search.php":
                        return Search(Get(q, "query"));
                    case DataServer + "quotes.php":
                        return Quotes(Get(q, "ids"));
                    case DataServer + "prices.php":
                        return Prices(Get(q, "id"), Get(q, "after"), Get(q, "before"));
                    case DataServer + "lastupdate.php":
                        return LastUpdate();
                    case DataServer + "splits.php":
                        return Splits(Get(q, "after"));
                    case Vendor + "cchildren.php":
                        return Lines("children.txt")[0];
                    case Vendor + "register.php":
                        // no key is ever valid, so there's never a registration to release either
                        return Get(q, "release") == "1" ? "ERROR" : "INVALID";
                }
                return null;
            }
            catch (IOException e)
            {
                return DatabaseError + ": " + e.Message;
            }
            catch (FormatException)
            {
                return "";
            }
        }

        static string Get(Dictionary<string, string> q, string name)
        {
            string value;
            return q.TryGetValue(name, out value) ? value : "";
        }

        /// <summary>A data file's lines, but for blank ones and the "#" lines that say what it holds.</summary>
        string[] Lines(string name)
        {
            return File.ReadAllLines(Path.Combine(dataPath, name)).Where(l => l != "" && !l.StartsWith("#")).ToArray();
        }

        static string Rows(IEnumerable<string> rows)
        {
            List<string> list = rows.ToList();
            return list.Count + "\n" + string.Join("", list.Select(r => r + "\n").ToArray());
        }

        /// <summary>assets.txt rows: ID|Symbol|Exchange|Name|Sector|Industry|PE|EPS|DivYield|Shares|DPS|PEG|PTS|PTB</summary>
        List<string[]> Assets()
        {
            return Lines("assets.txt").Select(l => l.Split('|')).ToList();
        }

        /// <summary>prices/ID.txt rows: Date|Open|High|Low|Close|Volume, oldest first, as traded (splits not applied)</summary>
        string[] PriceRows(string id)
        {
            return Lines(Path.Combine("prices", int.Parse(id) + ".txt"));
        }

        /// <summary>ID|Symbol|Exchange|Name|Sector|Industry|LastPrice|PreviousClose|Date|PE|EPS|DivYield|Shares|DPS|PEG|PTS|PTB</summary>
        string QuoteRow(string[] asset)
        {
            string[] prices = PriceRows(asset[0]);
            string[] last = prices[prices.Length - 1].Split('|');
            string previous = prices.Length > 1 ? prices[prices.Length - 2].Split('|')[4] : last[1];
            return string.Join("|", asset.Take(6).Concat(new string[] { last[4], previous, last[0] }).Concat(asset.Skip(6)).ToArray());
        }

        string Search(string query)
        {
            string text = Encoding.UTF8.GetString(Convert.FromBase64String(query)).Trim();
            if (text == "")
            {
                return "";
            }
            return Rows(Assets()
                .Where(a => a[1].StartsWith(text, StringComparison.OrdinalIgnoreCase) || a[3].IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(QuoteRow));
        }

        string Quotes(string ids)
        {
            if (ids == "")
            {
                return "";
            }
            string[] wanted = ids.Split(',');
            return Rows(Assets().Where(a => wanted.Contains(a[0])).Select(QuoteRow));
        }

        /// <summary>The prices after a date; else the Window prices before a date, or the latest ones.</summary>
        string Prices(string id, string after, string before)
        {
            if (id == "" || !Assets().Any(a => a[0] == id))
            {
                return "";
            }
            IEnumerable<string> prices = PriceRows(id);
            if (after != "")
            {
                return Rows(prices.Where(p => string.CompareOrdinal(p.Substring(0, 10), after) > 0));
            }
            if (before != "")
            {
                prices = prices.Where(p => string.CompareOrdinal(p.Substring(0, 10), before) < 0);
            }
            List<string> list = prices.ToList();
            return Rows(list.Skip(Math.Max(0, list.Count - Window)));
        }

        /// <summary>Exchange|Date: the date of each exchange's latest price.</summary>
        string LastUpdate()
        {
            return Rows(Assets()
                .GroupBy(a => a[2])
                .Select(g => g.Key + "|" + g.Select(a => PriceRows(a[0]).Last().Substring(0, 10)).Max()));
        }

        /// <summary>splits.txt rows: Exchange|Symbol|Date|Ratio ("2-1": two shares for one), those after a date.</summary>
        string Splits(string after)
        {
            return Rows(Lines("splits.txt").Where(l => string.CompareOrdinal(l.Split('|')[2], after) > 0));
        }
        #endregion
    }
}
