/*
 * Configures process-wide web access through a proxy and creates web clients with a request
 * timeout. Setup runs once: it reads the system's default proxy for a fixed site and installs a
 * Proxy wrapper as WebRequest.DefaultWebProxy. The credential methods cast that default back to
 * Proxy, so they call Setup first. Credentials come from application settings, or from the current
 * user's default credentials when both settings are empty. RequireAuthentication probes a test
 * address to learn whether the proxy still answers with 407 after the available credentials are
 * tried.
 */
using System;
using System.Net;
using ChartSellaVik.Properties;
using ChartSellaVik.Helper;

namespace ChartSellaVik.Helper
{
    public class Internet
    {
        public static string Username()
        {
            return Settings.Default.ProxyUsername;
        }
        public static string Password()
        {
            return Settings.Default.ProxyPassword;
        }


        static bool HasSetup = false;
        public static void Setup()
        {
            // Later calls return at once, so the wrapper is created and installed only once.
            if (HasSetup)
                return;

            ChartSellaVik.Helper.Debug.WriteLine("Setting Proxy Hack");

            string servername = WebRequest.DefaultWebProxy.GetProxy(new Uri("http://www.sellavik.com")).Host;
            int serverport = WebRequest.DefaultWebProxy.GetProxy(new Uri("http://www.sellavik.com")).Port;

            ChartSellaVik.Helper.Debug.WriteLine(servername + " " + serverport);

            Proxy proxy;

            // When no proxy applies, GetProxy returns the destination itself, so the host contains
            // the site's own domain and an empty WebProxy is used. Any other host is taken as the
            // proxy server, together with its port.
            bool doProxy = !servername.Contains("sellavik.com");
            ChartSellaVik.Helper.Debug.WriteLine("doProxy: " + doProxy);

            if (doProxy)
                proxy = new Proxy(servername, serverport);
            else
                proxy = new Proxy();


            // Local addresses go through the proxy too.
            proxy.BypassProxyOnLocal = false;

            WebRequest.DefaultWebProxy = proxy;

            HasSetup = true;
        }
        public static void SetCredentials()
        {
            Setup();
            // If both settings are empty, the logged-in user's credentials are used; otherwise a
            // NetworkCredential is built from them and only the username is logged. The cast needs
            // the Proxy wrapper that Setup installs, because any other default proxy would make it
            // null.
            if (Username() == "" && Password() == "")
                (WebRequest.DefaultWebProxy as Proxy).CredentialsHERE = CredentialCache.DefaultCredentials;
            else
            {
                ChartSellaVik.Helper.Debug.WriteLine(Username() + " : ********");
                (WebRequest.DefaultWebProxy as Proxy).CredentialsHERE = new NetworkCredential(Username(), Password());
            }
        }
        public static void SetCredentials(string username, string password)
        {
            // Stores the values in application settings, where Username and Password read them,
            // then applies them as the parameterless overload does.
            Settings.Default.ProxyUsername = username;
            Settings.Default.ProxyPassword = password;
            SetCredentials();
        }        

        public class WebDownload : WebClient
        {
            /// <summary>
            /// Time in milliseconds
            /// </summary>
            private int _timeout;
            /// <summary>
            /// Time in milliseconds
            /// </summary>
            public int Timeout
            {
                get { return _timeout; }
                set { _timeout = value; }
            }

            public WebDownload() : base()
            {
                // The default request timeout is 15000 ms, which is 15 seconds.
                this._timeout = 15000;
            }

            public WebDownload(int timeout)
                : base()
            {
                this._timeout = timeout;
            }

            /// <summary>
            /// Every request this client makes gets the configured timeout, because the base
            /// WebClient offers no timeout setting of its own.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address)
            {
                var result = base.GetWebRequest(address);
                result.Timeout = this._timeout;
                return result;
            }

            public new string DownloadString(string address)
            {
                return base.DownloadString(address);
            }
        }
        public static WebDownload CreateWC()
        {
            // Setup runs first so that this client's requests go through the installed proxy
            // wrapper.
            Setup();

            WebDownload wc = new WebDownload();
            wc.Headers.Add("user-agent", "Chart SellaVik App");

            return wc;
        }


        public class Proxy : IWebProxy
        {
            /// <summary>
            /// Every member forwards to this WebProxy; which constructor ran decides whether it
            /// names a proxy server.
            /// </summary>
            private WebProxy proxy;

            public Proxy()
            {
                proxy = new WebProxy();
            }

            public Proxy(string serverName, int port)
            {
                proxy = new WebProxy(serverName, port);

                proxy.UseDefaultCredentials = false;
            }

            public ICredentials Credentials
            {
                get
                {
                    return proxy.Credentials;
                }
                set
                {
                }
            }
            /// <summary>
            /// Writes go to the wrapped proxy's credentials; the static SetCredentials method
            /// assigns through this property.
            /// </summary>
            public ICredentials CredentialsHERE
            {
                get
                {
                    return proxy.Credentials;
                }
                set
                {
                    proxy.Credentials = value;
                }
            }

            public void SetCredentials(ICredentials credentials)
            {
                proxy.Credentials = credentials;
            }

            public bool BypassProxyOnLocal
            {
                get
                {
                    return proxy.BypassProxyOnLocal;
                }
                set
                {
                    proxy.BypassProxyOnLocal = value;
                }
            }

            public Uri GetProxy(Uri destination)
            {
                return proxy.GetProxy(destination);
            }

            public bool IsBypassed(Uri host)
            {
                return proxy.IsBypassed(host);
            }


            public bool UseDefaultCredentials
            {
                get
                {
                    return proxy.UseDefaultCredentials;
                }
                set
                {
                    proxy.UseDefaultCredentials = value;
                }
            }


            public Uri Address
            {
                get
                {
                    return proxy.Address;
                }
                set
                {
                    proxy.Address = value;
                }
            }
        }

        public static bool RequireAuthentication()
        {
            SetCredentials();

            // The probe address is used for all three attempts.
            string url = "http://www.google.com/";

            ChartSellaVik.Helper.Debug.WriteLine(WebRequest.DefaultWebProxy.GetProxy(new Uri(url)));

            // If the proxy for the probe address is the address itself, no proxy is in the way and
            // no authentication is needed.
            if (WebRequest.DefaultWebProxy.GetProxy(new Uri(url)).ToString() == url)
                return false;

            using WebClient wc = new WebClient();

            // The first attempt uses whatever SetCredentials applied. Any failure other than a 407
            // response, including a failure with no HTTP response at all, returns false.
            try
            {
                ChartSellaVik.Helper.Debug.WriteLine("Testing for authentication requirements");
                wc.DownloadString(url);
                return false;
            }
            catch (WebException ex)
            {
                using (HttpWebResponse response = ex.Response as HttpWebResponse)
                    if (response == null || response.StatusCode != HttpStatusCode.ProxyAuthenticationRequired)
                        return false;
            }

            WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;

            // The second attempt follows the assignment above, with the same rule for failures.
            try
            {
                ChartSellaVik.Helper.Debug.WriteLine("Trying default credentials");
                wc.DownloadString(url);
                return false;
            }
            catch (WebException ex)
            {
                using (HttpWebResponse response = ex.Response as HttpWebResponse)
                    if (response == null || response.StatusCode != HttpStatusCode.ProxyAuthenticationRequired)
                        return false;
            }

            // The third attempt reapplies the stored or default credentials. It returns true only
            // if this last attempt still gets a 407; any success or other failure returns false.
            SetCredentials();

            try
            {
                ChartSellaVik.Helper.Debug.WriteLine("Trying manual credentials");
                wc.DownloadString(url);

                return false;
            }
            catch (WebException ex)
            {
                using (HttpWebResponse response = ex.Response as HttpWebResponse)
                    if (response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        return true;
                    else
                        return false;
            }
        }
    }
}
