/*
 * Hosts a notes web page in an embedded browser and lets that page's script call the form's public
 * methods through ObjectForScripting, so the page can save and read note files in the local note
 * folder, open notes, launch programs and take screen captures. The server base address is read
 * through Registry2 under regKey_, and Load and Activated build the notes.aspx address from it.
 * loadPage records each address in the hidden text box, and the change handler on that box asks
 * the page to prompt a save before navigating. Most browser calls go through the frames
 * NoteListFrame and NoteEditorFrame and swallow any exception, so a missing page or frame does
 * nothing. A user close only hides the window; any other close saves, waits and signs out.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Security.Permissions;
using System.Diagnostics;
using System.Threading;

using System.Xml;
using System.Runtime.InteropServices;
using Ralvavan.Config;
using Ralvavan.Security.Client;


namespace BelreTra {
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class Form1 : Form {

		static public string DotNET_Version = "2.0";

		/// <summary>
		/// Key path and value names passed to Registry2 for the server, client and note locations;
		/// OpenObject substitutes the same values into decrypted paths.
		/// </summary>
		string regKey_ = "Software\\Ralvavan\\PCSecretary";
		string regServerLocation_ = "ServerLocation";
		string regClientLocation_ = "ClientLocation";

		/// <summary>
		/// Last address handed to loadPage or built in Load; textBox1_TextChanged passes it to the
		/// page's promptSave script.
		/// </summary>
		string myUrl_ = "";
		string noteid_ = "";
		
		string noteLocation_ = UserSetting.UserSetting.noteFolderPath;
		/// <summary>
		/// Stays true until the first Load or Activated finishes, so the "select a server" message
		/// boxes are not shown on startup.
		/// </summary>
		bool isFirstLoad = true;

		private System.Runtime.Remoting.Channels.Tcp.TcpChannel chan;

		[DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		public delegate void ReQuestRALVAVANBrowserPopUp();
		public event ReQuestRALVAVANBrowserPopUp requestRalvavanBrowserPopUpEvent;

		public delegate void SelectServerFromList();
		public event SelectServerFromList selectServerFromList;

		[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
		public Form1() {
			InitializeComponent();
			this.Text = "RALVAVAN Notebook";


			// Writes the configured note folder under NoteLocation at startup, so
			// readNoteLocation, SaveNote and ReadNote have a value before any page calls them.
			setNoteLocation();
			// Page script can reach this form's public methods only because the class is marked
			// ComVisible(true).
			webBrowser1.ObjectForScripting = this;
			this.webBrowser1.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
			this.textBox1.TextChanged += new EventHandler(textBox1_TextChanged);
			webBrowser1.ProgressChanged += new System.Windows.Forms.WebBrowserProgressChangedEventHandler(webBrowser1_ProgressChanged);
			webBrowser1.ScriptErrorsSuppressed = true;

			

			this.Activated +=new EventHandler(Form1_Activated);
			this.requestRalvavanBrowserPopUpEvent +=new ReQuestRALVAVANBrowserPopUp(Form1_requestRalvavanBrowserPopUpEvent);

			NoteRemotingInit();
			webBrowser1.ScriptErrorsSuppressed = true;

			this.GotFocus+= new EventHandler(Form1_GotFocus);
		}

		private void Form1_Load(object sender, EventArgs e) {
			// An empty or missing value ends Load without navigating; Activated will try again
			// with Registry2.serverLocation.
			serverLocation_ = Registry2.GetValue(regKey_, regServerLocation_);
			if (serverLocation_ == null || serverLocation_ == "") {
				return;
			}
			// noteid_ is used only here, so setNoteID must be called before the form loads to have
			// any effect.
			myUrl_ = serverLocation_ + "notes.aspx?" + noteid_;
			if (!(serverLocation_.ToLower().StartsWith("http"))) {
				if (!isFirstLoad) {
					MessageBox.Show("Please select a server from the server list");
				}
				// Raises selectServerFromList, which must have a subscriber or this line throws.
				selectServerFromList();
			} else {
				loadPage(myUrl_);
			}
			isFirstLoad = false;
		}

		void Form1_GotFocus(object sender, EventArgs e) {
			// GotFocus sets TopMost and Activated clears it, so the window comes to the front once
			// and then stops staying on top.
			this.TopMost = true;
		}

		void Form1_requestRalvavanBrowserPopUpEvent() {
		}
		void NoteRemotingInit() {
			// Subscribes to killNote on ElvaLio.lorreLixRemotable; the handler may run off the UI
			// thread, which is why NoteRemotable_killNote marshals itself.
			ElvaLio.lorreLixRemotable.killNote += new ElvaLio.lorreLixRemotable.NoteExitDelegate(NoteRemotable_killNote);
		}
		void Form1_Activated(object sender, EventArgs e) {
			this.TopMost=false;

			bool noPage = false;
			bool noServer = false;
			string serverUrl = "";
			// A null Url and an empty Url both count as no page being loaded.
			if (this.webBrowser1.Url != null) {
				if (this.webBrowser1.Url.ToString() == "") {
					noPage = true;
				}
			} else {
				noPage = true;
			}
			if (noPage) {
				serverUrl = Ralvavan.Config.Registry2.serverLocation;
				if (string.IsNullOrEmpty(serverUrl)) {
					noServer = true;
				}
			}

			if (noPage && !noServer == false) {
				if (!isFirstLoad) {
					MessageBox.Show("Cannot load RALVAVAN Notebook properly because RALVAVAN server is not selected. Please select a server first then try again.");
				}
			} else if (noPage && !noServer) {
				// Adds a slash only when the address lacks one, so a base ending in "app" becomes
				// "app/notes.aspx" and one ending in "app/" does not get a doubled slash.
				if (!(serverUrl.Trim().EndsWith("/"))) {
					serverUrl += "/";
				}
				serverUrl+="notes.aspx";
				webBrowser1.Navigate(new Uri(serverUrl));
			}
			// RefreshFlg is static, so setting it from anywhere makes the next activation reload
			// the page.
			if (RefreshFlg) {
				RefreshWeb();
			}
			isFirstLoad = false;
		}

		delegate void SafeCallBack2();
		void NoteRemotable_killNote() {
			// Calls back onto the UI thread, then waits half a second before Application.Exit ends
			// the message loop.
			if (this.InvokeRequired) {
				SafeCallBack2 d = new SafeCallBack2(NoteRemotable_killNote);
				this.Invoke(d);
			} else {
				Thread.Sleep(500);
				Application.Exit();
			}

		}
		void webBrowser1_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e) {

			long percent = 0;
			// Guards against dividing by zero and against negative progress values; 30 of 200
			// gives 15 and a red light, 190 of 200 gives 95 and yellow, 0 to 5 leaves the colour
			// unchanged.
			if (e.MaximumProgress > 0 && e.CurrentProgress > 0) {
				percent = Math.Min(100, e.CurrentProgress * 100 / e.MaximumProgress);
			}
			progressBar1.Value = Convert.ToInt32(percent);
			if (progressBar1.Value > 5 && progressBar1.Value < 90) {
				panel_browserStatus_Indicator.BackColor = Color.Red;
			} else if (progressBar1.Value >= 90 && progressBar1.Value < 100) {
				panel_browserStatus_Indicator.BackColor = Color.Yellow;
			} else if (progressBar1.Value==100){
				panel_browserStatus_Indicator.BackColor = Color.LightGreen;
			}
		}
		public void popupRalvavanBrowser() {
			requestRalvavanBrowserPopUpEvent();

		}
		private void noteRemotable_loadNote(string url) {
			if (string.IsNullOrEmpty(url)) {
				return;
			}
			// The search ignores case; adding "noteid".Length + 1 skips the name and the '=' sign,
			// so "notes.aspx?noteid=17" yields "17" and "noteid=17&x=1" yields "17&x=1".
			int startpos = url.ToLower().IndexOf("noteid=");
			if (startpos > -1) {
				startpos = startpos + "noteid".Length + 1;
				string noteid = url.Substring(startpos);
				if (!(string.IsNullOrEmpty(noteid))) {
					loadANotePage(noteid);
				}
			}
		}

		private delegate void SafeCallBack(string s);
		public void loadANotePage(string NoteID) {
			// Page script and remoting can call this off the UI thread, so it re-invokes itself on
			// the form's thread before touching the browser.
			if (this.InvokeRequired) {
				SafeCallBack d = new SafeCallBack(loadANotePage);
				this.Invoke(d, new object[] { NoteID });
			} else {
				try {
					HtmlWindowCollection col = this.webBrowser1.Document.Window.Frames;
					HtmlWindow parentFrame = null;
					if (col != null) {
						parentFrame = col["NoteListFrame"];
					}

					// parentFrame stays null when there are no frames; the resulting exception is
					// caught, so the script is not called and the window is not shown.
					HtmlDocument htmlDoc = parentFrame.Document;
					htmlDoc.InvokeScript("open_note", new string[] { NoteID });
					this.Show();
					this.Activate();
				} catch {

				}
			}
			
		}

		public void promptSave() {
            try
            {
                HtmlWindowCollection col = this.webBrowser1.Document.Window.Frames;
                HtmlWindow editorNoteFrame = null;
                if (col != null)
                    editorNoteFrame = col["NoteEditorFrame"];
                // Asks the editor frame's script to prompt a save; if there is no document or no
                // editor frame, the exception is swallowed and nothing happens.
                editorNoteFrame.Document.InvokeScript("promptSave");
            }
            catch { 
            }
		}

		/// <summary>
		/// Set by other code and cleared only by RefreshWeb after a successful refresh.
		/// </summary>
		public static bool RefreshFlg { get; set; }


		public bool setNoteLocation(string url) {
			try {
				if (url == null || url == "" || url.ToLower().StartsWith("http://")) {
					return false;
				} else {
					noteLocation_ = url;
					Registry2.SetValue(regKey_, "NoteLocation", noteLocation_);
					return true;
				}
			} catch {
				return false;
			}
		}
		public bool setNoteLocation() {
			try {
				string noteLocation = UserSetting.UserSetting.noteFolderPath;
				Registry2.SetValue(regKey_, "NoteLocation", noteLocation);
				return true;
			} catch {
				return false;
			}
		}

		public string readNoteLocation() {

			return Registry2.GetValue(regKey_, "NoteLocation");
		}

		void Form1_FormClosing(object sender, FormClosingEventArgs e) {
			// A user close only hides the form and cancels the close, unless Ctrl is held; closes
			// from Windows or Application.Exit prompt a save, pause one second and call SignOut.
			if (e.CloseReason == CloseReason.UserClosing) {
				promptSave();
				if (Control.ModifierKeys == Keys.Control) {
					// The user is pressing the control key down so do not cancel
					// the event - let it pass through so the application can
					// terminate in response to the close button click
					return;
				}

				this.Visible = false;
				e.Cancel = true;

			} else {
                promptSave();
                System.Threading.Thread.Sleep(1000);
                SignOut();
			}
		}

		public void logout() {
			try {
				// With no frames the call returns early. A failure shows "select a server" only
				// when no document has been loaded.
				if (this.webBrowser1.Document.Window.Frames.Count == 0) {
					return;
				}
				if (this.webBrowser1.Document.Window.Frames["NoteListFrame"] != null) {
					this.webBrowser1.Document.Window.Frames["NoteListFrame"].Document.InvokeScript("logout");
				}
			} catch {
				if (this.webBrowser1.Document == null) {
					MessageBox.Show("Please select a server.");
				}
			}

		}
		void SignOut() {
			// Runs the page's myScript function on the top document; it does nothing if no
			// document is loaded, and script errors are swallowed.
			if (this.webBrowser1.Document != null) {
                try
                {
                    String Jscript = "var tempIFrame=document.createElement('iframe');tempIFrame.setAttribute('name','logoutFrame');tempIFrame.setAttribute('id','logoutFrame');tempIFrame.setAttribute('src','" + serverLocation_ + "logout.aspx');tempIFrame.style.display='none';IFrameObj = document.body.appendChild(tempIFrame);";
                    this.webBrowser1.Document.InvokeScript("myScript");
                }
                catch {
                }
			}
			
		}
		/// <summary>
		/// textBox1 is hidden and changed only by loadPage, so every new address first asks
		/// NoteListFrame to prompt a save. Assigning the same text again does not raise this event.
		/// </summary>
		private void textBox1_TextChanged(object sender, EventArgs e) {
			try {
				HtmlWindowCollection col = this.webBrowser1.Document.Window.Frames;
				HtmlWindow iFrame = null;
				if (col != null) {
					iFrame = col["NoteListFrame"];
				}

				HtmlDocument htmlDoc = iFrame.Document;
				htmlDoc.InvokeScript("promptSave", new string[] { this.myUrl_ });
			} catch {
			}
		}
		private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
			string title;
			try {
				// Any missing document, frame, head or title ends the handler without touching the
				// indicator or pageLoadTries.
				HtmlDocument htmlDoc = this.webBrowser1.Document;
				HtmlWindowCollection col = this.webBrowser1.Document.Window.Frames;
				HtmlWindow iFrame = col["NoteListFrame"];
				HtmlElementCollection headElements = iFrame.Document.GetElementsByTagName("head");
				HtmlElement headerElement = headElements[0];

				HtmlElementCollection titles = headerElement.GetElementsByTagName("title");
				title = titles[0].InnerText;
			} catch {
				return;
			}

			// The user is offered at most three refreshes in a row; each Yes increments
			// pageLoadTries, and any other outcome resets it to zero and turns the light green.
			if (title.ToLower().IndexOf("error") > -1 && pageLoadTries<3) {
				panel_browserStatus_Indicator.BackColor = Color.Red;
				DialogResult result = MessageBox.Show("RALVAVAN Notebook encountered an error when communicating with the server. Do you want to refresh the page?", "Refresh Request",
				   MessageBoxButtons.YesNo);
				if (result == DialogResult.Yes) {
					System.Threading.Thread.Sleep(500);
					webBrowser1.Refresh();
					pageLoadTries++;
					return ;
				}

			}
			pageLoadTries = 0;
			panel_browserStatus_Indicator.BackColor = Color.LightGreen;
		}


		string serverLocation_ = "";
		public void loadPage(string site) {
			try {
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			

				// Records the address even when it is not navigated, and setting textBox1 fires
				// the save prompt before Navigate leaves the current page.
				textBox1.Text = myUrl_ = site; 
			
				if (site != "" && site != null) {
					// Only addresses that begin with "http" are navigated; anything else is stored
					// and ignored.
					if (site.StartsWith("http")) {
						webBrowser1.Navigate(new Uri(site));
					}
				}

			} catch (Exception ex) {
				MessageBox.Show(ex.Message);
			} finally {
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
		}

		public void setNoteID(string noteID) {
			noteid_ = noteID;
		}
		void showDialog(string noteID) {
			XmlDocument xDoc = new XmlDocument();

			// Builds a RalvavanMessage document with one Item holding Type, LocalID set to the
			// note id, and an empty Description, then shows it modally in DialogBox.
			xDoc.LoadXml("<RalvavanMessage></RalvavanMessage>");
			XmlNode root = xDoc.DocumentElement;
			XmlElement Item, xElem;

			Item = xDoc.CreateElement("Item");
			root.AppendChild(Item);

			xElem = xDoc.CreateElement("Type");
			xElem.InnerText = "254";
			Item.AppendChild(xElem);

			xElem = xDoc.CreateElement("LocalID");
			xElem.InnerText = noteID;
			Item.AppendChild(xElem);


			xElem = xDoc.CreateElement("Description");
			xElem.InnerText = "";
			Item.AppendChild(xElem);

			DialogBox myDialogBox = new DialogBox(xDoc.OuterXml);
			myDialogBox.ShowDialog();
		}

		public delegate void FindReminders(string noteID, string globalID);
		public event FindReminders findReminders;
		public void BelreTra(string noteID, string globalID) {
			// Raises findReminders, which throws if nothing has subscribed.
			findReminders(noteID, globalID);
		}


		void RefreshNoteList() {
			HtmlDocument htmlDoc = this.webBrowser1.Document;
			HtmlWindowCollection col = this.webBrowser1.Document.Window.Frames;
			HtmlWindow iFrame = null;
			if (col != null) {
				iFrame = col["NoteListFrame"];
			}
			// Reloads the note list frame by navigating it to its own current URL; unlike the
			// other frame calls, failures here are not caught.
			iFrame.Navigate(iFrame.Url.ToString());
		}

		public void OpenObject(string encryptedPath, ulong extID) {
			byte[] p = System.Convert.FromBase64String(encryptedPath);
			// The decrypted text must have the form "file|arguments|id"; placeholders such as
			// %ClientLocation% are replaced by the values stored through Registry2 before
			// splitting.
			string path = Encryption.Decrypt(p);
			path = path.Replace("%ProgramFiles%", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles));
			path = path.Replace("%ClientLocation%", Registry2.GetValue(regKey_, regClientLocation_));
			path = path.Replace("%ServerLocation%", Registry2.GetValue(regKey_, regServerLocation_));


			char[] sep = new char[1];
			sep[0] = '|';
			// Fewer than three parts throws IndexOutOfRangeException, and a non-numeric third part
			// throws FormatException; the caller receives both.
			string[] fileInfo = path.Split(sep);

			string file = fileInfo[0];
			string arg = fileInfo[1];
			ulong fileExtID = System.Convert.ToUInt64(fileInfo[2]);
			// The program starts only when the caller's extID equals the id in the decrypted text;
			// otherwise nothing happens.
			if (extID == fileExtID) {
				System.Diagnostics.Process prc = new System.Diagnostics.Process();
                string programPath = file.Replace("%ProgramFiles%", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles));
                programPath = get_program_location(programPath);
                prc.StartInfo.FileName = programPath;
				prc.StartInfo.Arguments = arg;
                prc.Start();
			}
		}
		/// <summary>
		/// Static, so the retry count in webBrowser1_DocumentCompleted is shared by all instances
		/// of this form.
		/// </summary>
		public static int pageLoadTries = 0; 
		public void ScreenCapture() {
			ScreenCap.Capture cap = new ScreenCap.Capture();
			cap.AppForm = this;
			cap.DoCapture();

			// AutoSave runs only when the capture produced an image.
			if (cap.CapImage != null) {
				cap.AutoSave();
			}

		}
		

		public void SaveNote(string fileName, string html) {
			string noteLocation = readNoteLocation();
			try {
				if (Path.IsPathRooted(noteLocation)) {
					// The folder and file name are joined without a separator, so the folder must
					// end in one. A name that resolves outside the folder, such as "..\x.htm",
					// returns without writing and shows no message.
					if (!Path.GetFullPath(noteLocation + fileName).StartsWith(Path.GetFullPath(noteLocation))) {
						return;
					}
					if (!Directory.Exists(noteLocation)) {
						Directory.CreateDirectory(noteLocation);
					}
					// Overwrites any existing file and writes it as UTF-8.
					using (StreamWriter outfile = new StreamWriter(noteLocation + fileName, false, Encoding.UTF8)) {
						outfile.Write(html);
						outfile.Close();
					}
				} else {
					MessageBox.Show("Error: Failed to save this note because the note location at " + noteLocation + " is not a valid folder.");
				}
			} catch {
				// The message depends on whether the folder exists: a missing folder means it
				// could not be created, and an existing one means the file could not be written.
				if (!Directory.Exists(noteLocation)) {
					MessageBox.Show("Error: Do not have the permission to create note storage at location at \"" + noteLocation + "\". Please manually create this folder and try again.");
				} else {
					MessageBox.Show("Error: Do not have the permission to save note in the folder \"" + noteLocation + "\". Please grant permission for RALVAVAN Notebook to access this folder.");
				}
			}
		}
		public string ReadNote(string fileName) {
			string html = "";
			string noteLocation = readNoteLocation();
			FileInfo fi = new FileInfo(noteLocation + fileName);
			// Returns an empty string when the file is missing or resolves outside the note
			// folder; read errors are not caught and reach the caller.
			if (fi.Exists && fi.FullName.StartsWith(Path.GetFullPath(noteLocation))) {
				StreamReader infile = new StreamReader(fi.FullName, Encoding.UTF8);
				html = infile.ReadToEnd();
				infile.Close();
			}
			return html;
		}
		private void button1_Click(object sender, EventArgs e) {
			webBrowser1.Refresh();
		}

		/// <summary>
		/// Returns the path unchanged if the file exists. Otherwise it swaps the ProgramFiles
		/// environment value for the ProgramFiles(x86) value, so "C:\Program Files\A\a.exe" becomes
		/// "C:\Program Files (x86)\A\a.exe". It returns "" if that result is not rooted, exists as
		/// neither file nor folder, or cannot be checked.
		/// </summary>
		public static string get_program_location(string progf) {
			if (File.Exists(progf)) { 
				return progf;
			}

			string ProgFilesx86 = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			string ProgFiles = System.Environment.GetEnvironmentVariable("ProgramFiles");

			
			progf = progf.Replace(ProgFiles, ProgFilesx86);
			if (!Path.IsPathRooted(progf)) {
				return "";
			}
			try {
				if (!File.Exists(progf) && !Directory.Exists(progf)) {
					return "";
				}
			} catch {
				return "";
			}

			return progf;
		}
		public void RefreshWeb() {
			if (this.webBrowser1 == null) {
				return;
			}
			// RefreshFlg is cleared only after an actual refresh, so with no page loaded the
			// request stays pending until a later activation.
			if (this.webBrowser1.Url == null) {
				return;
			}

			webBrowser1.Refresh();
			RefreshFlg = false;
		}
	}
}
