/*
 * This is the entry point. It reads the command-line switches into static fields and installs a
 * process-wide certificate check. It then lets the app config override two of Utilities' URLs
 * before the main form runs.
 */
using System;
using System.Windows.Forms;
using System.Net.Security;
using System.Configuration;

namespace TunnelBrokerUpdate
{
    static class Program
    {
        internal static string CUSTOMIP = string.Empty;
        internal static bool STARTUP = false;

      
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg.IndexOf("/customip", StringComparison.InvariantCultureIgnoreCase) == 0 )
                {
                    // A bare "/customip" is exactly 9 characters, so it leaves CUSTOMIP empty.
                    if (arg.Length > 9)
                    {
                        CUSTOMIP = arg.Substring(9);
                        CUSTOMIP = CUSTOMIP.Trim();
                    }
                }
                else if (arg.IndexOf("/startup", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    STARTUP = true;
                }
            }

            // server certificate validation callback
            System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ValidateCertificate);

            // The ?? operator keeps the compiled-in default when the config key is absent.
            Utilities.url_checkversion = ConfigurationManager.AppSettings["url_checkversion"] ?? Utilities.url_checkversion;
            Utilities.url_update = ConfigurationManager.AppSettings["url_update"] ?? Utilities.url_update;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }

        // accepts only certificates that pass validation
        private static bool ValidateCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
        {
            // The request is rejected if any policy error is present, including a name mismatch, a
            // chain failure or a missing certificate.
            return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }
   
    }
}
