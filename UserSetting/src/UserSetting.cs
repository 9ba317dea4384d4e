/*
 * Keeps the application's server list and current-server choice in static fields, and stores them
 * as an XML file under the user's Personal folder. saveSettingToFile writes a ServerList root that
 * holds the current server and the user and machine names, with one Server child for each entry of
 * servers. loadSettingFromFile reads that same layout back and rebuilds servers and servers_Type,
 * both of which are keyed by server URL. Constructing an instance loads the file when it exists,
 * and addServer saves right after each addition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using Ralvavan.Config;
using Ralvavan.SQL;


namespace UserSetting
{
    public class UserSetting
    {
        /// <summary>
        /// Personal resolves to the user's documents folder, and every path below is built on it
        /// with Windows backslash separators.
        /// </summary>
        private static string rootFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        private static string userSettingPath = rootFolder + "\\Ralvavan Saved Files\\Personal Settings";
        private static string configPath = userSettingPath + "\\RALVAVAN Servers.config";

        /// <summary>
        /// Kept as a string because it is copied to and from an XML attribute unchanged.
        /// </summary>
        public static string autoPopupServerList = "false";
        public static string CurrentServerName = "";
        public static string CurrentServerURL = "";
        public static sqlTypes CurrentServerSQLType = sqlTypes.ORACLE;
        /// <summary>
        /// Maps URL to display name; loadSettingFromFile stores the URLs lowercased.
        /// </summary>
        public static Hashtable servers = new Hashtable();
        /// <summary>
        /// Maps the same URL keys to a SQL type; a server may have no entry here.
        /// </summary>
        public static Dictionary<string, sqlTypes> servers_Type = new Dictionary<string, sqlTypes>();

        public const string SQLType_Attribute = "SQLType";
        public const string ServerName_Attribute = "Name";
        public const string ServerURL_Attribute = "URL";
        
        public static string noteFolderPath = rootFolder + "\\Ralvavan Saved Files\\Notes\\";
        public static string emailFolderPath = rootFolder + "\\ralvavan saved files\\Emails";

        /// <summary>
        /// All state is static, so every instance shares whatever this load fills in.
        /// </summary>
        public UserSetting()
        {
            if (File.Exists(configPath))
                loadSettingFromFile();
        }

        public static bool activateUserSetting()
        {
            return false;
        }

        public static bool deactivateUserSetting()
        {
            return false;
        }

        public static void setToDefault()
        {
        }

        public static void saveSettingToFile()
        {
            //save settings to file
            XmlDocument settingDocument = new XmlDocument();
            XmlDeclaration xmlDeclaration = settingDocument.CreateXmlDeclaration("1.0", "utf-8", null);
            // DocumentElement is still null at this point, so the declaration goes in as the
            // document's first node.
            settingDocument.InsertBefore(xmlDeclaration, settingDocument.DocumentElement);
            
            XmlElement xmlServerList = settingDocument.CreateElement("ServerList");
            xmlServerList.SetAttribute("autoPopupServerList", autoPopupServerList);
            settingDocument.AppendChild(xmlServerList);
            //save system configuration

            xmlServerList.SetAttribute("User", SystemInformation.UserName);
            xmlServerList.SetAttribute("Computer", Environment.MachineName);
            //Database
            if (CurrentServerName != "" && CurrentServerURL != "")
            {
                xmlServerList.SetAttribute("CurrentServerName", CurrentServerName);
                xmlServerList.SetAttribute("CurrentServerURL", CurrentServerURL);
				xmlServerList.SetAttribute("CurrentServerSQLType_Attribte", CurrentServerSQLType.ToString());
            }
            else
            {
                xmlServerList.SetAttribute("CurrentServerName", "[not selected]");
                xmlServerList.SetAttribute("CurrentServerURL", "");
            }

            //save server list
            IDictionaryEnumerator servers_Enum = servers.GetEnumerator();
            while (servers_Enum.MoveNext())
            {
                XmlElement xmlServer = settingDocument.CreateElement("Server");
                // The Hashtable key is the URL and its value is the name, so Value goes into Name
                // and Key goes into URL.
                xmlServer.SetAttribute(ServerName_Attribute, servers_Enum.Value.ToString());
                xmlServer.SetAttribute(ServerURL_Attribute, servers_Enum.Key.ToString());
                //URL_Type
                if (servers_Type.ContainsKey(servers_Enum.Key.ToString()))
                    xmlServer.SetAttribute(SQLType_Attribute, servers_Type[servers_Enum.Key.ToString()].ToString());

                xmlServerList.AppendChild(xmlServer);
            }


            //add back to core in case new elements are initiated
            settingDocument.AppendChild(xmlServerList);
           
            try
            {
                // Creates the Personal Settings folder on the first save; any failure while
                // creating it or writing the file is shown in a message box and not passed to the
                // caller.
                if (!Directory.Exists(Path.GetDirectoryName(configPath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(configPath));
                settingDocument.Save(configPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: Exception \"" + ex.Message + "\".");
            }
        }

        public static void loadSettingFromFile()
        {
            if (!File.Exists(configPath))
                return;
            XmlDocument settingDocument = new XmlDocument();
            // With no resolver, external resources referenced by the file are not fetched while it
            // loads.
            settingDocument.XmlResolver = null;
            settingDocument.Load(configPath);
            XmlNode xmlServerListNode = settingDocument.SelectSingleNode("ServerList");
            if (xmlServerListNode != null)
            {
                if (xmlServerListNode.Attributes["autoPopupServerList"] != null)
                    autoPopupServerList = xmlServerListNode.Attributes["autoPopupServerList"].Value;
                // These two reads expect both attributes to exist, which saveSettingToFile
                // ensures; a file without them throws out of this method.
                CurrentServerName = xmlServerListNode.Attributes["CurrentServerName"].Value;
                CurrentServerURL = xmlServerListNode.Attributes["CurrentServerURL"].Value;
                //CurrentServer SQLType
                if (xmlServerListNode.Attributes["CurrentServerSQLType_Attribte"] != null)
                    CurrentServerSQLType = Names.stringToSqlTypes(xmlServerListNode.Attributes["CurrentServerSQLType_Attribte"].Value);
                else
                    CurrentServerSQLType = sqlTypes.ORACLE;
                //Load Server List
                XmlNodeList xmlServerList = settingDocument.SelectNodes("ServerList/Server");
				// The server list and servers_Type are cleared before reloading, so each type is the
				// file's.
				if (xmlServerList != null)
				{
					servers.Clear();
					servers_Type.Clear();
					foreach (XmlNode xmlServer in xmlServerList)
					{
						try
						{
							if (xmlServer.Attributes[ServerName_Attribute].Value != "" &&
								xmlServer.Attributes[ServerURL_Attribute].Value != "" &&
								xmlServer.Attributes[ServerURL_Attribute].Value.ToLower().StartsWith("http://") &&
								!servers.ContainsKey(xmlServer.Attributes[ServerURL_Attribute].Value.ToLower()))
							{
								servers.Add(xmlServer.Attributes[ServerURL_Attribute].Value.ToLower(), xmlServer.Attributes[ServerName_Attribute].Value);

							}
							// The type is recorded even for elements the check above rejected. A
							// repeated URL makes Add throw, and the empty catch swallows it, so
							// the first type stays; a missing Name or URL attribute is skipped the
							// same way.
							if (xmlServer.Attributes[SQLType_Attribute] != null)
							{
								sqlTypes type = Names.stringToSqlTypes(xmlServer.Attributes[SQLType_Attribute].Value);
								servers_Type.Add(xmlServer.Attributes[ServerURL_Attribute].Value.ToLower(), type);
							}
						}
						catch
						{
						}
					}
				}
			}
        }

        /// <summary>
        /// The URL is stored exactly as given, without the lowercasing that loadSettingFromFile
        /// applies. Hashtable.Add throws on a key that already exists, and in that case nothing is
        /// saved.
        /// </summary>
        public static void addServer(string url, string name)
        {
            servers.Add(url, name);
            saveSettingToFile();
        }
    }
}
