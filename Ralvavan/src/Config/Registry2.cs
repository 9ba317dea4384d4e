/*
 * Keeps the registry settings of the Registry class and adds a current database engine type,
 * stored as text under the same key and also held in a static field. The location and connection
 * string properties choose their subkey from that field, not from the registry. So
 * currentServerType must be read or set first in a session, and until then the field holds
 * sql2000. Reads give "" on any failure, and writes pass failures on.
 */
using System;



using Microsoft.Win32;

using System.Windows.Forms;

namespace Ralvavan.Config
{
    public class Registry2
    {

        /// <summary>
        /// Reassigned by every GetValue call and closed before that call returns.
        /// </summary>
        static public RegistryKey key = null;

        public Ralvavan.SQL.sqlTypes serverType;




        /// <summary>
        /// Behaves like Registry.GetValue: it returns "" for a missing key, a missing value, a
        /// non-string value or any other exception.
        /// </summary>
        public static string GetValue(string keyPath, string valueName)
        {
            string szValue = "";

            try
            {

                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath);
                if (key != null)
                {
                    if (key.GetValue(valueName) != null)
                    {
                        szValue = (string)key.GetValue(valueName);
                    }
                }

            }
            catch (Exception e)
            {
                string s = e.Message;
            }
            finally
            {
                if (key != null)
                    key.Close();
            }


        

            return szValue;

        }

        public static void SetValue(string sKeyName, string sName, string sValue)
        {



            RegistryKey keyApp;

            // Opened outside the try, so a failure here reaches the caller directly. Later
            // failures are rethrown after finally has closed the key.
            keyApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sKeyName, true);

            try
            {

                if (keyApp == null)
                {
                    keyApp = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sKeyName);
                }

                keyApp.SetValue(sName, sValue);




            }
            catch (Exception e)
            {
                string s = e.Message;
                throw;
            }
            finally
            {
                if (keyApp != null)
                    keyApp.Close();
            }



        }


        /// <summary>
        /// Cache for the engine type. The getter below refreshes it from the registry on each read,
        /// and the setter assigns it before storing the text.
        /// </summary>
        private static Ralvavan.SQL.sqlTypes currentServerType_ = Ralvavan.SQL.sqlTypes.sql2000;


        static public Ralvavan.SQL.sqlTypes currentServerType
        {


            get
            {
                // A missing value comes back as "", which selects none, as do "none" and any
                // unknown text. Matching ignores case, so "SQL2005" gives sql2005.
                string stype = GetValue("Software\\Ralvavan\\PCSecretary", "CurrentServerType");

                switch (stype.ToLower())
                {

                    case "sql2000":
                        currentServerType_ = Ralvavan.SQL.sqlTypes.sql2000;
                        break;
                    case "sql2005":
                        currentServerType_ = Ralvavan.SQL.sqlTypes.sql2005;
                        break;
                    default:
                        currentServerType_ = Ralvavan.SQL.sqlTypes.none;
                        break;

                }

                // Reading this property is what points serverLocation and ConnectionString at the
                // engine stored in the registry.
                return currentServerType_;
            }

            set
            {


                // The field is assigned before the registry write, so it keeps the new value even
                // when SetValue throws.
                currentServerType_ = value;

                string stype = "";

                switch (currentServerType_)
                {
                    case Ralvavan.SQL.sqlTypes.sql2000:
                        stype = "sql2000";
                        break;

                    case Ralvavan.SQL.sqlTypes.sql2005:
                        stype = "sql2005";
                        break;

                    // none, vistaDB and every remaining value are all stored as "none", which the
                    // getter reads back as none.
                    default:
                        stype = "none";
                        break;
                }

                SetValue("Software\\Ralvavan\\PCSecretary", "CurrentServerType", stype);
            }
        }


        static public string serverLocation
        {
            get
            {
                // Uses only the cached field. For sql2000 the value is read from the sql2000
                // subkey, for sql2005 from the sql2005 subkey, and for any other type from the
                // parent key.
                switch (currentServerType_)
                {
                    case Ralvavan.SQL.sqlTypes.sql2000:
                        return GetValue("Software\\Ralvavan\\PCSecretary\\sql2000", "ServerLocation");

                    case Ralvavan.SQL.sqlTypes.sql2005:
                        return GetValue("Software\\Ralvavan\\PCSecretary\\sql2005", "ServerLocation");

                    default:
                        return GetValue("Software\\Ralvavan\\PCSecretary", "ServerLocation");
                }
            }
            set
            {
                switch (currentServerType_)
                {
                    case Ralvavan.SQL.sqlTypes.sql2000:
                        SetValue("Software\\Ralvavan\\PCSecretary\\sql2000", "ServerLocation", value);
                        break;

                    case Ralvavan.SQL.sqlTypes.sql2005:
                        SetValue("Software\\Ralvavan\\PCSecretary\\sql2005", "ServerLocation", value);
                        return;

                    default:
                        SetValue("Software\\Ralvavan\\PCSecretary", "ServerLocation", value);
                        break;
                }


                SetValue("Software\\Ralvavan\\PCSecretary", "ServerLocation", value);
            }

        }

        /// <summary>
        /// This value and clientLocation are shared by all engine types and sit directly in the
        /// parent key.
        /// </summary>
        static public string noteLocation
        {

            get
            {
                return GetValue("Software\\Ralvavan\\PCSecretary", "NoteLocation");
            }
            set
            {
                SetValue("Software\\Ralvavan\\PCSecretary", "NoteLocation", value);
            }

        }

        static public string clientLocation
        {
            get
            {
                return GetValue("Software\\Ralvavan\\PCSecretary", "ClientLocation");
            }
            set
            {
                SetValue("Software\\Ralvavan\\PCSecretary", "ClientLocation", value);
            }
        }

        /// <summary>
        /// Chooses the subkey from the cached field: sql2000 reads the sql2000 subkey, and every
        /// other type reads the sql2005 one.
        /// </summary>
        static public string ConnectionString
        {
            get
            {
                switch (currentServerType_)
                {
                    case Ralvavan.SQL.sqlTypes.sql2000:
                        return GetValue("Software\\Ralvavan\\PCSecretary\\sql2000", "ConnectionString");

                    case Ralvavan.SQL.sqlTypes.sql2005:
                        return GetValue("Software\\Ralvavan\\PCSecretary\\sql2005", "ConnectionString");

                    default:
                        return GetValue("Software\\Ralvavan\\PCSecretary\\sql2005", "ConnectionString");


                }
            }
            set
            {
                switch (currentServerType_)
                {
                    case Ralvavan.SQL.sqlTypes.sql2000:
                        SetValue("Software\\Ralvavan\\PCSecretary\\sql2000", "ConnectionString", value);
                        break;

                    case Ralvavan.SQL.sqlTypes.sql2005:
                        SetValue("Software\\Ralvavan\\PCSecretary\\sql2005", "ConnectionString", value);
                        break;

                    default:
                        SetValue("Software\\Ralvavan\\PCSecretary\\sql2005", "ConnectionString", value);
                        break;

                }
            }

        }

    }
}
