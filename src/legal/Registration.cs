/*
 * Manages a license registration tied to this machine. ComputerID hashes the serial numbers of the
 * physical disks into a machine identifier and caches it for the process. Register and
 * ClearRegistration send the key and that identifier to Program.registration_url and act on the
 * plain-text reply. A successful Register stores the identifier in the Registration setting and
 * the key in RegistrationKey. IsRegistered is true only while both settings are non-empty, and
 * releasing clears just the identifier.
 */
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Management;

namespace ChartSellaVik.legal
{
    public class Registration
    {
        /// <summary>
        /// Holds the machine identifier once ComputerID has computed it, so the WMI query runs at
        /// most once per process.
        /// </summary>
        private static string compid = "";

        /// <summary>
        /// Error is 0, and it is also the result for any network failure or unrecognised reply.
        /// </summary>
        public enum RegistrationResult : int
        {
            Error,
            Validated,
            Invalid,
            InUse
        }

        public static bool IsRegistered
        {
            get
            {
                return Properties.Settings.Default.Registration != "" && Properties.Settings.Default.RegistrationKey != "";
            }
        }

        public static string RegistrationKey
        {
            get 
            {
                return Properties.Settings.Default.RegistrationKey;
            }
        }

        /// <summary>
        /// Clears only the stored identifier, locally and without contacting the server. The key is
        /// kept, and IsRegistered becomes false.
        /// </summary>
        public static void ForceRelease()
        {
            Helper.Debug.WriteLine("Forcing release.");
            Properties.Settings.Default.Registration = "";
            Properties.Settings.Default.Save();
        }







        public static bool ClearRegistration()
        {
            Helper.Debug.WriteLine("Starting process");
            bool result = false;


            Helper.Internet.WebDownload client = Helper.Internet.CreateWC();
            string key = ComputerID();
            string registration_url = Program.registration_url + "?key=" + RegistrationKey + "&computer_id="+key+"&release=1";
            string response = "";
            try
            {
                response = client.DownloadString(registration_url);
            }
            catch
            {
                // A failed request returns false and leaves the settings unchanged.
                return result;
            }

            // Only the exact reply "RELEASED" clears the stored identifier. "ERROR" and any other
            // text both return false.
            switch (response)
            {
                case "RELEASED":
                    Properties.Settings.Default.Registration = "";
                    Properties.Settings.Default.Save();
                    result = true;
                    break;
                case "ERROR":
                    result = false;
                    break;
                default:
                    break;
            }

            
            return result;
        }

        public static string GetRegistration
        {
            get { return Properties.Settings.Default.Registration; }
        }

        public static void CheckRegistration()
        {
            Helper.Debug.WriteLine("Is registered: " + IsRegistered.ToString());
            Helper.Debug.WriteLine("Saved Computer ID: " + GetRegistration);
            Helper.Debug.WriteLine("Find Real Computer ID: " + ComputerID());
            // Match is true when the identifier saved at registration equals the one computed from
            // the current hardware.
            Helper.Debug.WriteLine("Match: " + (Properties.Settings.Default.Registration == ComputerID()).ToString());
        }

        public static RegistrationResult Register(string key)
        {
            try
            {

                string computer_id = ComputerID();

                #region network operation if possible
                string registration_url = Program.registration_url + "?key=" + key + "&computer_id=" + computer_id;
                Helper.Internet.WebDownload wc = Helper.Internet.CreateWC();
                string response = "";
                try
                {
                    response = wc.DownloadString(registration_url);
                }
                catch
                {
                    return RegistrationResult.Error;
                }
                // Replies are matched exactly. On "VALIDATED" both settings are saved, the other
                // two known replies map to their results, and any other text falls through to
                // Error below.
                switch (response)
                {
                    case "VALIDATED":
                        Properties.Settings.Default.Registration = computer_id;
                        Properties.Settings.Default.RegistrationKey = key;
                        Properties.Settings.Default.Save();
                        Helper.Debug.WriteLine(Properties.Settings.Default.Registration);

                        return RegistrationResult.Validated;
                    case "INVALID":
                        return RegistrationResult.Invalid;
                    case "INUSE":
                        return RegistrationResult.InUse;
                }

                #endregion
            }
            catch 
            {
                return RegistrationResult.Error;
            }

            return RegistrationResult.Error;
        }

        public static string ComputerID()
        {
            
            if (compid == "")
            {
                ManagementObjectSearcher moSearch = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
                string searcher = "ilovemyself";
                // Each disk that has a serial number adds it in the order WMI returns the disks,
                // so adding, removing or reordering disks changes the identifier. Hashing the
                // joined string gives the identifier a fixed length.
                foreach (ManagementObject mo in moSearch.Get())
                {
                    if (mo["SerialNumber"] != null)
                    {
                        searcher += mo["SerialNumber"].ToString();
                    }
                }
                searcher = CalculateMD5Hash(searcher);
                compid = searcher;
                return searcher;
            }
            else
                return compid;
        }

        public static string CalculateMD5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // ASCII encoding turns every non-ASCII character into '?', so different non-ASCII
            // characters in the same position produce the same hash.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "X2" writes each byte as two uppercase hex digits, so the 16-byte MD5 hash
                // becomes a 32-character string.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }
        
    }
}
