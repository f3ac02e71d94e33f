/*
 * Holds the endpoint URLs along with two helpers: one builds a web client with proxy credentials
 * filled in, and one asks the version endpoint whether a newer release exists.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Net;

namespace TunnelBrokerUpdate
{
    public static class Utilities
    {

        /// <summary>
        /// Fetch TWebClient by overriding WebClient
        /// </summary>       
        public static TWebClient GetWebClient()
        {
            TWebClient retval = new TWebClient();            
            // Default credentials are assigned only when a proxy is present and has no credentials
            // of its own.
            if ((retval.Proxy != null) && (retval.Proxy.Credentials == null))
            {
                retval.Proxy.Credentials = CredentialCache.DefaultCredentials;
            }
            return retval;
            
        }

        /// <summary>
        /// These are static initial values; Program.Main can replace url_checkversion and
        /// url_update from the app config before they are used.
        /// </summary>
        public static string url_checkversion = "http://www.welrarex.org/apps/TunnelBrokerUpdate/currentver.php?v=" + About.Version;
        public static string url_downloadurl = "http://www.welrarex.org/apps/TunnelBrokerUpdate/download.php?up=1";
        public static string url_update = "https://ipv4.tunnelbroker.net/nic/update";

        /// <summary>
        /// Checks for updates.
        /// </summary>
        /// <returns>True if updates available, false if no updates, null if cannot connect</returns>
        public static bool? CheckUpdates()
        {
            try
            {
                string result = GetWebClient().DownloadString(url_checkversion);
                if (string.IsNullOrEmpty(result))
                    return false;
                double newver = 0;
                // Parsing uses the invariant culture, so "2.1" reads the same under every locale.
                // Unparsable text leaves newver at 0, which returns false.
                double.TryParse(result, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out newver);
                if (newver <= 0)
                    return false;

                // For example, a response of 2.1 against a current version of 2.0 returns true,
                // while an equal value returns false.
                if (newver > About.Version)
                    return true;
                return false;
            }
            catch (Exception)
            {
                return null;
            }
        }
     }
}
