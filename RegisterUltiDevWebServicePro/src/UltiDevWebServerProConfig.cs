using System;
using System.Collections.Generic;
using System.IO;

using UWS.Configuration;

using RALVAVAN.Message;

namespace RegisterUltiDevWebServicePro
{
    public class UltiDevWebServerProConfig
    {
        /// <summary>
        /// Both application roots are built from this folder, and getInstallRALVAVANServers scans
        /// its subdirectories to decide which applications are installed.
        /// </summary>
        private static string ralvavanServerProgFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\ralvavan\One Album Server";
        #region "Static properties and variables"

        /// <summary>
        /// Each read builds a new Guid from the literal. The same value is used for the Metabase
        /// lookup, the registration check and the serverInfo record of the enumDB application.
        /// </summary>
        public static Guid _guid_enumDB { get { return new Guid("{AE99F97F-4C25-4D4d-B851-F785981ADF73}"); } }
        public static Guid _guid_sql2005 { get { return new Guid("{5D73E120-2981-4ed8-A0AA-FFB13BB6E75C}"); } }

        #endregion

        #region "Metabase configEntry Classed"

        /// <summary>
        /// Static so that the static getRALVAVAN_LocalWebServiceURL can read it; it stays null until
        /// RegisterEnumDb runs, and the URL lookup then returns null.
        /// </summary>
        private static UWS.Configuration.WebAppConfigEntry configEntry_enumDB { get; set; }
        /// <summary>
        /// Counterpart of configEntry_enumDB for the SQL2005 application. It is set by
        /// RegisterSQL2005 and read by getRALVAVAN_LocalWebServiceURL.
        /// </summary>
        private static UWS.Configuration.WebAppConfigEntry configEntry_2005 { get; set; }
        #endregion

        #region "Web Server Attribute"

        private static string ApplicationDescription_enumDB = "RALVAVAN lorreLix Web Services Listing";
        private static string ApplicationName_enumDB = "RALVAVAN_lorreLix_enumDB";
        private static string ralvavan_virtualDir_enumDB = "enumDb";
        private static string DefaultDocument_enumDB = "Service.asmx";
        /// <summary>
        /// Static initializers run in textual order, so ralvavanServerProgFolder and the virtual
        /// directory name, both declared above, are already set when this path is combined.
        /// </summary>
        private static string ralvavan_root_enumDB = Path.Combine(ralvavanServerProgFolder, ralvavan_virtualDir_enumDB);
        /// <summary>
        /// Becomes the only listen address of the enumDB entry when it is first registered.
        /// </summary>
        private static ushort ApplicationPort_enumDB = 10123;

        private static string ApplicationDescription_sql2005 = "RALVAVAN lorreLix WWWROOT_SQL2005";
        private static string ApplicationName_sql2005 = "RALVAVAN_lorreLix_SQL2005";
        private static string ralvavan_virtualDir_sql2005 = "WWWROOT_sql2005";
        private static string DefaultDocument_sql2005 = "default.aspx";
        private static string ralvavan_root_sql2005 = Path.Combine(ralvavanServerProgFolder, ralvavan_virtualDir_sql2005);
        private static ushort ApplicationPort_sql2005 = 2499;

        #endregion

        /// <summary>
        /// The URL lookup handles only enumDB and sql2005; for every other value it returns null.
        /// </summary>
        public enum RalvavanServerTypes
        {
            enumDB, sql2000, sql2005, off, mssql2008
        }

        /// <summary>
        /// One installed application as stored in ralvavanServerList: its GUID, its first listener
        /// URL, its physical root and its type.
        /// </summary>
        public struct serverInfo
        {
            public Guid guid;
            public string url;
            public string path;
            public RalvavanServerTypes type;
        }

        public enum CommandSet
        {
            RestartCassini,
            WakeUpUltidev,
            RegisterAll
        }

        /// <summary>
        /// Keyed by type, so each application appears at most once; getInstallRALVAVANServers
        /// replaces an existing entry instead of adding a second one.
        /// </summary>
        public Dictionary<RalvavanServerTypes, serverInfo> ralvavanServerList = new Dictionary<RalvavanServerTypes, serverInfo>();

        public UltiDevWebServerProConfig()
        {
            // Order matters: the config entries must be loaded by the two Register calls before
            // getInstallRALVAVANServers asks them for URLs.
            try
            {
                RegisterEnumDb();
                RegisterSQL2005();
                getInstallRALVAVANServers();
            }
            catch (Exception ex)
            {
                // The caught error is kept as the inner exception, with its own stack trace.
                throw new Exception("Encounter an error trying to register application on Ultidev server. Error 1110151007! Details:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Loads the enumDB config entry into the static property. Only when FindApplication
        /// returns null for the GUID does it fill in description, name, folders, default document
        /// and a single listen port, then register the entry for the current .NET runtime.
        /// </summary>
        private void RegisterEnumDb()
        {
            try
            {
                //retrieves the configuration entry outside of the if statement, we may need the config later on, even if the WebApp has already been registered.
                configEntry_enumDB = Metabase.GetWebAppEntry(_guid_enumDB);

                if (Metabase.FindApplication(_guid_enumDB) == null)				// if the app is already registered there is nothing to do
                {
                    configEntry_enumDB.ApplicationDescription = ApplicationDescription_enumDB;
                    configEntry_enumDB.ApplicationName = ApplicationName_enumDB;
                    configEntry_enumDB.PhysicalDirectory = ralvavan_root_enumDB;
                    configEntry_enumDB.VirtualDirectory = ralvavan_virtualDir_enumDB;
                    configEntry_enumDB.DefaultDocument = DefaultDocument_enumDB;

                    // Clearing first leaves port 10123 as the entry's only listen address.
                    configEntry_enumDB.ListenAddresses.Clear();
                    configEntry_enumDB.ListenAddresses.AddAddresses(new ListenAddress(ApplicationPort_enumDB));

                    Metabase.RegisterApplication(RuntimeVersion.CurrentDotNetVersion, false, configEntry_enumDB);
                    Console.WriteLine("Rregister EnumDB application on the Ultidev Server has succeeded.");
                }
            }
            catch (Exception ex)
            {
                // ex itself is kept as the inner exception.
                throw new Exception("Failed to register enumDB to the UltiDev Web server Pro. Error code: 1109161108", ex);
            }
            
        }

        /// <summary>
        /// Same flow as RegisterEnumDb, but for the SQL2005 application. Here the virtual directory
        /// is set to null and no default document is assigned, so DefaultDocument keeps whatever
        /// value the loaded entry already carries.
        /// </summary>
        private void RegisterSQL2005()
        {
            try
            {
                //retrieves the configuration entry outside of the if statement, we may need the config later on, even if the WebApp has already been registered.
                configEntry_2005 = Metabase.GetWebAppEntry(_guid_sql2005);

                if (Metabase.FindApplication(_guid_sql2005) == null)				// if the app is already registered there is nothing to do
                {
                    configEntry_2005.ApplicationDescription = ApplicationDescription_sql2005;
                    configEntry_2005.ApplicationName = ApplicationName_sql2005;
                    configEntry_2005.PhysicalDirectory = ralvavan_root_sql2005;
                    configEntry_2005.VirtualDirectory = null;

                    configEntry_2005.ListenAddresses.Clear();
                    configEntry_2005.ListenAddresses.AddAddresses(new ListenAddress(ApplicationPort_sql2005));
                    Metabase.RegisterApplication(RuntimeVersion.CurrentDotNetVersion, false, configEntry_2005);
                    Console.WriteLine("Rregister SQL2005 application on the Ultidev Server has succeeded.");
                }
            }
            catch (Exception ex)
            {
                // This uses the same error code as RegisterEnumDb; only the message text tells the
                // two failures apart.
                throw new Exception("Failed to register sql2005 to the UltiDev Web server Pro. Error code: 1109161108", ex);
            }

        }

        /// <summary>
        /// Scans the direct subdirectories of the program folder. A folder matches an application
        /// when its lower-cased path contains that application's lower-cased root. The enumDB root
        /// is tested first, so a folder that matches it is never checked against SQL2005.
        /// </summary>
        public void getInstallRALVAVANServers()
        {
            bool found = false;

            if (Directory.Exists(ralvavanServerProgFolder))
            {
                string[] dirs = Directory.GetDirectories(ralvavanServerProgFolder);

                foreach (string dir in dirs)
                {
                    if (found) return;

                    string url = "";
                    serverInfo serverInfo = new serverInfo();

                    // Example: a subfolder named ...\One Album Server\ENUMDB matches, because both
                    // sides are lower-cased before the substring test.
                    if (dir.ToLower().IndexOf(UltiDevWebServerProConfig.ralvavan_root_enumDB.ToLower()) > -1)
                    {
                        url = getRALVAVAN_LocalWebServiceURL(RalvavanServerTypes.enumDB);

                        if (!String.IsNullOrEmpty(url) && url.ToLower().IndexOf("http://") > -1)
                        {
                            lorreLixMessages.showFlashMessage("Complete Registration of RALVAVAN enumDB", 1000, 100);

                            serverInfo.guid = _guid_enumDB;
                            serverInfo.path = UltiDevWebServerProConfig.ralvavan_root_enumDB;
                            serverInfo.url = url;
                            serverInfo.type = RalvavanServerTypes.enumDB;

                            // Removing any existing entry first stops Add from throwing on a
                            // duplicate key when this method runs more than once on the same
                            // instance.
                            if (ralvavanServerList.Count > 0 && ralvavanServerList.ContainsKey(RalvavanServerTypes.enumDB))
                            {
                                ralvavanServerList.Remove(RalvavanServerTypes.enumDB);
                            }
                            ralvavanServerList.Add(RalvavanServerTypes.enumDB, serverInfo);
                        }
                    }
                    else if (dir.ToLower().IndexOf(UltiDevWebServerProConfig.ralvavan_root_sql2005.ToLower()) > -1)
                    {
                        url = getRALVAVAN_LocalWebServiceURL(RalvavanServerTypes.sql2005);

                        // The same URL check as for enumDB applies here: a null or non-http result
                        // leaves the list untouched.
                        if (!String.IsNullOrEmpty(url) && url.ToLower().IndexOf("http://") > -1)
                        {
                            lorreLixMessages.showFlashMessage("Complete Registration of RALVAVAN SQL2005 Server", 1000, 100);

                            serverInfo.guid = _guid_sql2005;
                            serverInfo.path = UltiDevWebServerProConfig.ralvavan_root_sql2005;
                            serverInfo.url = url;
                            serverInfo.type = RalvavanServerTypes.sql2005;

                            // As above, removing first avoids a duplicate-key exception from Add
                            // on a repeated scan.
                            if (ralvavanServerList.Count > 0 && ralvavanServerList.ContainsKey(RalvavanServerTypes.sql2005))
                            {
                                ralvavanServerList.Remove(RalvavanServerTypes.sql2005);
                            }
                            ralvavanServerList.Add(RalvavanServerTypes.sql2005, serverInfo);
                        }
                    }

                }

            }

            return;
        }

        /// <summary>
        /// Returns the first HTTP listener URL of the stored config entry for the given type. It
        /// returns null when that entry is still null, when it yields no URLs, or when the type is
        /// neither enumDB nor sql2005.
        /// </summary>
        public static string getRALVAVAN_LocalWebServiceURL(RalvavanServerTypes type)
        {

            string[] urls = null;

            switch (type)
            {
                case RalvavanServerTypes.enumDB:
                    if (configEntry_enumDB != null)
                    {
                        urls = configEntry_enumDB.GetHttpListenerUrls();
                    }
                    break;

                case RalvavanServerTypes.sql2005:
                    if (configEntry_2005 != null)
                    {
                        urls = configEntry_2005.GetHttpListenerUrls();
                    }
                    break;

                default:
                    return null;

            }

            // Only the first URL is used; any further listener URLs are ignored.
            if (urls != null && urls.Length > 0)
            {
                string url = urls[0];

                if (url.IndexOf("*") > -1)
                {
                    url = url.Replace("*", "localhost");
                }

                return url;
            }

            return null;
        }
    }
}
