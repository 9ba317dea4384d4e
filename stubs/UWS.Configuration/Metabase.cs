// Stand-in for UltiDev Web Server Pro's configuration API (UWS.Configuration), a host program
// that is not on this platform. Only the members RegisterUltiDevWebServicePro (004) calls. The
// metabase keeps the registered applications in an XML file under the user's application data
// folder, so a later run, and lorreLix, find them; no web server is started.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace UWS.Configuration
{
    /// <summary>
    /// Entries live only in the XML file: GetWebAppEntry and FindApplication reread it on every
    /// call, and RegisterApplication loads every entry, drops any with the same ID, appends the
    /// given one and rewrites the whole file, ignoring its runtime and directory-browsing
    /// arguments. Ports are saved as one comma-separated attribute and parsed back into
    /// ListenAddress objects, from which GetHttpListenerUrls builds wildcard-host URLs.
    /// </summary>
    public enum RuntimeVersion
    {
        CurrentDotNetVersion
    }

    public class ListenAddress
    {
        public ushort Port;

        public ListenAddress(ushort port)
        {
            Port = port;
        }
    }

    public class ListenAddressCollection : List<ListenAddress>
    {
        public void AddAddresses(params ListenAddress[] addresses)
        {
            AddRange(addresses);
        }
    }

    public class WebAppConfigEntry
    {
        public Guid ApplicationID;
        public string ApplicationDescription;
        public string ApplicationName;
        public string PhysicalDirectory;
        public string VirtualDirectory;
        public string DefaultDocument;
        public ListenAddressCollection ListenAddresses = new ListenAddressCollection();

        public string[] GetHttpListenerUrls()
        {
            string path = string.IsNullOrEmpty(VirtualDirectory) ? "/" : "/" + VirtualDirectory + "/";
            return ListenAddresses.ConvertAll(a => "http://*:" + a.Port + path).ToArray();
        }
    }

    public static class Metabase
    {
        public static string FilePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UltiDev Web Server Pro"), "Metabase.xml");

        /// <summary>
        /// The registered entry, or a new one with this ID.
        /// </summary>
        public static WebAppConfigEntry GetWebAppEntry(Guid applicationID)
        {
            WebAppConfigEntry entry = FindApplication(applicationID);
            if (entry == null)
            {
                entry = new WebAppConfigEntry();
                entry.ApplicationID = applicationID;
            }
            return entry;
        }

        public static WebAppConfigEntry FindApplication(Guid applicationID)
        {
            return Load().Find(e => e.ApplicationID == applicationID);
        }

        public static void RegisterApplication(RuntimeVersion runtime, bool allowDirectoryBrowsing, WebAppConfigEntry entry)
        {
            List<WebAppConfigEntry> entries = Load();
            entries.RemoveAll(e => e.ApplicationID == entry.ApplicationID);
            entries.Add(entry);

            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("Metabase");
            document.AppendChild(root);
            foreach (WebAppConfigEntry e in entries)
            {
                XmlElement app = document.CreateElement("Application");
                app.SetAttribute("ID", e.ApplicationID.ToString());
                app.SetAttribute("Description", e.ApplicationDescription ?? "");
                app.SetAttribute("Name", e.ApplicationName ?? "");
                app.SetAttribute("PhysicalDirectory", e.PhysicalDirectory ?? "");
                app.SetAttribute("VirtualDirectory", e.VirtualDirectory ?? "");
                app.SetAttribute("DefaultDocument", e.DefaultDocument ?? "");
                app.SetAttribute("Ports", string.Join(",", e.ListenAddresses.ConvertAll(a => a.Port.ToString()).ToArray()));
                root.AppendChild(app);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            document.Save(FilePath);
        }

        private static List<WebAppConfigEntry> Load()
        {
            List<WebAppConfigEntry> entries = new List<WebAppConfigEntry>();
            if (!File.Exists(FilePath))
            {
                return entries;
            }
            XmlDocument document = new XmlDocument();
            document.Load(FilePath);
            foreach (XmlElement app in document.SelectNodes("Metabase/Application"))
            {
                WebAppConfigEntry e = new WebAppConfigEntry();
                e.ApplicationID = new Guid(app.GetAttribute("ID"));
                e.ApplicationDescription = app.GetAttribute("Description");
                e.ApplicationName = app.GetAttribute("Name");
                e.PhysicalDirectory = app.GetAttribute("PhysicalDirectory");
                e.VirtualDirectory = app.GetAttribute("VirtualDirectory");
                e.DefaultDocument = app.GetAttribute("DefaultDocument");
                foreach (string port in app.GetAttribute("Ports").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    e.ListenAddresses.Add(new ListenAddress(ushort.Parse(port)));
                }
                entries.Add(e);
            }
            return entries;
        }
    }
}
