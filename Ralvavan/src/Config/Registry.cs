/*
 * Reads and writes string values under the current user's registry hive. Read failures become an
 * empty string, while write failures reach the caller. The three location properties go to the
 * registry on every get and set, with no caching, so a value written through one of them is seen
 * by the next read at once.
 */
using System;



using Microsoft.Win32;

using System.Windows.Forms;

namespace Ralvavan.Config
{
    public class Registry
    {

        static public RegistryKey key = null;


        /// <summary>
        /// Opens keyPath read-only and returns "" when the key or the value is missing. It also
        /// returns "" on any exception, such as an InvalidCastException when the stored value is
        /// not a string.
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

            // This key is opened writable outside the try, so an exception from this call reaches
            // the caller without passing through the catch below.
            keyApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sKeyName, true);

            try
            {

                if (keyApp == null)
                {
                    // A missing key is created along with any missing parent keys, so the first
                    // write of a setting needs no setup beforehand.
                    keyApp = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sKeyName);
                }

                keyApp.SetValue(sName, sValue);



                keyApp.Close();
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

        static public string serverLocation
        {
            get
            {
                return GetValue("Software\\Ralvavan\\PCSecretary", "ServerLocation");
            }
            set
            {
                SetValue("Software\\Ralvavan\\PCSecretary", "ServerLocation", value);
            }
        }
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
    }

}
