/*
 * Main reads the server URL from the registry, takes an optional noteid argument, and uses a named
 * mutex to tell whether another process holds it. If one does, it asks that process through
 * ElvaLio's remoting client to open the notes page, with up to three tries.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Threading;
using Ralvavan.Security.Client;
using Ralvavan.Config;



namespace BelreTra
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main( string[] args )
        {
            Application.EnableVisualStyles();

			string noteid = "";
			string serverURL = Registry2.GetValue("Software\\Ralvavan\\PCSecretary", "ServerLocation");
			if (serverURL == null || serverURL == "" || (!(serverURL.StartsWith("http")))) {
				MessageBox.Show("Please select a server by usnig the 'Select a Server' utility then relaunch BelreTra.\nRALVAVAN Note needs to exit.");
				return;
			}
			// Keeps the argument from "noteid=" to its end in its original case, so
			// "open?NoteId=42" gives "NoteId=42", which is appended after "notes.aspx?".
			if (args.Length > 0 && args[0] != "" && args[0].ToLower().IndexOf("noteid=") > -1) {
				int pos = args[0].ToLower().IndexOf("noteid=");
				int s = args[0].Length - pos;
				noteid = args[0].Substring(pos, s);
			}

			String mName = "64884AA1-99E3-44b8-8F04-2B0C58E88D80";
			bool onlyInstance;
			Mutex mutex = new Mutex(true, mName, out onlyInstance);

			try {
				// The mutex passes at once when this process created it, so success here means no
				// other process holds it.
				if (mutex.WaitOne(1000, false)) {
					MessageBox.Show("Please launch RALVAVAN then try again.");
				} else {
					ElvaLio.lorreLixInterface obj = ElvaLio.lorreLixRemotable.Client_loadNotePage();
					if (obj == null) {
						MessageBox.Show("Failed to send note to Ralvavan Notebook Application. Issue#BelreTra 0801231213a");
					} else {
						// After a failed send the user is asked: OK tries again, Cancel stops.
						for (int lp = 0; lp < 3; lp++) {
							try {
								obj.loadNotePage(serverURL + "notes.aspx?" + noteid);
								break;
							} catch {
								DialogResult result = MessageBox.Show("Failed to send note to Ralvavan Notebook Application. Issue#BelreTra 0801231213b.\n\nIf this is due to the firewall blocking the application, (1)grant the permission then (2)click 'OK' to proceed.", "RALVAVAN issue", MessageBoxButtons.OKCancel);
								if (result == DialogResult.Cancel) {
									break;
								}
							}
						}
					}
				}
			} catch (Exception ex) {
				MessageBox.Show(ex.Message);
			} finally {
				mutex.Close();
			}
			 
        }
    }
}
