/*
 * Holds the application's settings as public fields and persists them as XML through
 * XmlSerializer. The static constructor runs before any member is used: it makes sure a per-user
 * application-data subfolder exists and points Filename at a file inside it, so callers can pass
 * Filename to Load and Save. Load falls back to a default-initialized instance when reading fails,
 * and Save reports failure as false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace TunnelBrokerUpdate
{
    /// <summary>
    /// Preferences for the application
    /// </summary>
    [Serializable()]
    public class Prefs
    {
        public static string Filename;
        private const string tbuFolder = "tunnelbrokerupd";

        static Prefs()
        {
            Filename = "conff.xml";
            string p = System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), tbuFolder);
            if (!System.IO.Directory.Exists(p))
                System.IO.Directory.CreateDirectory(p);
            // Filename starts as the bare file name and is replaced here by the full path inside
            // the created folder.
            Filename = System.IO.Path.Combine(p, Filename);
        }

        /// <summary>
        /// Initialized inline so that a fresh or default-loaded instance starts with an empty list
        /// rather than null.
        /// </summary>
        public List<string> CheckRemoteIP = new List<string>();

        public string tunnelgid = string.Empty;
        public string userid = string.Empty;
        public string password = string.Empty;
        public string ipaddr = string.Empty;
        public bool checkUpdates = true;
        public bool autoUpdate = true;
        public int checkMinutes = 5;
        public bool UseUpdateKey = true;
        /// <summary>
        /// Has no initializer, so a default instance holds 0.
        /// </summary>
        public int ipcheck;
      
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the instance it fills
        /// during Deserialize.
        /// </summary>
        public Prefs() { }

       
        /// <summary>
        /// Loads preferences from the XML file
        /// </summary>
        /// <param name="fname">XML file name</param>
        /// <returns>Preferences class with loaded settings</returns>
        public static Prefs Load(string fname)
        {
            try
            {
                XmlSerializer x = new XmlSerializer(typeof(Prefs));
                using (StreamReader reader = new StreamReader(fname))
                    return (Prefs)x.Deserialize(reader);
            }
            catch (System.IO.FileNotFoundException)
            {
                return new Prefs();
            }
            catch (Exception)
            {
                return new Prefs();
            }
        }

        /// <summary>
        /// Saves preferences to the XML file
        /// </summary>
        /// <param name="fname">XML file name</param>
        /// <param name="p">Preferences class</param>
        /// <returns>True if successful</returns>
        public static bool Save(string fname, Prefs p)
        {
            try
            {
                XmlSerializer x = new XmlSerializer(typeof(Prefs));
                // StreamWriter creates the file, or overwrites it if it already exists.
                using (StreamWriter writer = new StreamWriter(fname))
                    x.Serialize(writer, p);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }


}
