/*
 * Keeps a list of server addresses, lets the user pick one, and points the reminder and notebook
 * windows at it from the tray. The saved list lives in UserSetting.servers, with the URL as key
 * and the nickname as value, and UserSetting.servers_Type holds each URL's SQL type. The
 * constructor registers remoting, checks the licence and merges any locally registered servers
 * into that list. Form_Main_Load fills the list view, and it runs again on every refresh.
 * Connecting passes the selected URL through button_connect_Click into SetServer, which appends
 * "admin/" and hands the address to form_browser. label_currentServer holds the chosen nickname
 * and URL, and saveSettings writes them back to the settings file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.IO;
using System.Threading;
using System.Timers;
using Ralvavan.Config;
using Ralvavan.SQL;

using RegisterUltiDevWebServicePro;
using CherryTomato_Server;
using RalvavanBrowser;
using BelreTra;
using UserSetting;
using ElvaLio;

namespace RALVAVAN.lorreLix
{
    /// <summary>
    /// Main window of the tray application. It holds the server list, and it creates the reminder
    /// (Form_browser) and notebook (Form1) windows and wires them together. Closing it from the
    /// title bar only hides it. The process ends through Application.Exit or a system shutdown.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class Form_Main : System.Windows.Forms.Form
    {

        #region Variables
        /// <summary>
        /// This is a unique mutual exclusive used to identify of more than 1 instance of this program is running. 
        /// </summary>
        public static string mutexName="64884AA1-99E3-44b8-8F04-2B0C58E88D80";

        /// <summary>
        /// Static, so it is shared by every instance. Form_Main_Load copies it at entry and clears
        /// it after the first pass, so the first-load-only steps run once per process.
        /// </summary>
        private static Boolean isFirstLoad = true;
        /// <summary>
        /// Created in Form_Main_Load or in SetServer. Most handlers call it without a null check,
        /// so they depend on Form_Main_Load having run first.
        /// </summary>
        RalvavanBrowser.Form_browser form_browser;

        /// <summary>
        /// Created in Form_Main_Load, or by the remoting handlers if a request arrives while it is
        /// still null.
        /// </summary>
        BelreTra.Form1 form_note;
        /// <summary>
        /// Set from the saved settings in loadSettings and not changed elsewhere in this class.
        /// </summary>
        public string currentServerName;
        /// <summary>
        /// Starts as the saved URL. SetServer then overwrites it with the connected address, which
        /// ends in "admin/".
        /// </summary>
        public string currentServerURL;
        /// <summary>
        /// Built during field initialisation, before the constructor body runs. The constructor
        /// then calls checkLicense on it before any licence query in Form_Main_Load.
        /// </summary>
        private MainForm licenseform = new MainForm(lorreLixProductPackage.Exchange);

        private System.Collections.ArrayList serverList_ = new System.Collections.ArrayList();
        private System.Timers.Timer timer1 = new System.Timers.Timer();
        /// <summary>
        /// Used once per start of the file sync helper, to delay the request that tells it how to
        /// show its window.
        /// </summary>
        private System.Timers.Timer timer2 = new System.Timers.Timer();
        /// <summary>
        /// Tray icon. Its right-click menu is contextMenuStrip1, and a double-click opens the
        /// reminder window.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon1;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button button_newServerOk;
        private System.Windows.Forms.Button button_newServerCancel;
        private System.Windows.Forms.Button button_addNewServer;
        private System.Windows.Forms.Button button_RemoveServer;
        private System.Windows.Forms.Panel panel_newServer;
        private System.Windows.Forms.TextBox textBox_serverName;
        private System.Windows.Forms.TextBox textBox_serverURL;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.Button button_done;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox textBox_selectedURL;
        private System.Windows.Forms.Button button_connect;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label_currentServer;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1_notebook;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1_browser;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem loginToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem quitToolStripMenuItem;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.ToolStripMenuItem toolBoxToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem activateLicenseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem versionToolStripMenuItem;
        /// <summary>
        /// Checked means "do not pop up". Both the change handler and saveSettings store the
        /// inverse of this box as the pop-up setting.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBox_popup;

        /// <summary>
        /// RALVAVAN server registry interface object.
        /// </summary>
        private UltiDevWebServerProConfig ultiDevWebServerPro;

        private System.Windows.Forms.LinkLabel linkLabel1;
        #endregion

        /// <summary>
        /// This bool value indicates whether the lorreLix Setup has found some good valid data of UltiDevWebServer Pro/Plus server configuration
        /// </summary>
        bool isFine = true;

        /// <summary>
        /// The steps run in a fixed order. Old helpers are killed, the controls are built, remoting
        /// is registered, the licence is checked, and then the local server configuration is read
        /// and merged into the saved list.
        /// </summary>
        public Form_Main()
        {
            // Stops any file sync helper left over from an earlier run. Form_Main_Load starts a
            // fresh one, so only one copy ends up running.
            KillOldRalvavanFileSync();

            // This must come before any code that touches a control. Later steps and
            // Form_Main_Load read and write these fields.
            InitializeComponent();
            System.Windows.Forms.Application.EnableVisualStyles();

            // Registers the remoting endpoint before the form loads. Form_Main_Load later
            // subscribes to its loadNote event, which delivers note requests from other processes.
            lorreLixRemotable.Server_Register();
            // Runs before Form_Main_Load, which then only asks the licence form for its state.
            licenseform.checkLicense();
            licenseform.setFormTitle("RALVAVAN lorreLix-Core Trial");
            this.Text = "RALVAVAN lorreLix";
            string clientLocation = Registry.clientLocation;

            //for those who have RALVAVAN lorreLix version 1.x installed.
            Boolean foundOldVersionInstalled=false;
            // Older installs are detected on disk. A folder whose name starts with "wwwroot" must
            // hold an "admin" subfolder with more than 10 files.
            String progr_loc=Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\RALVAVAN\One Album Server";
            // Nothing is searched when the folder is missing, so foundOldVersionInstalled stays
            // false.
            if (Directory.Exists(progr_loc))
            {
                // Only the direct subfolders are listed. A "wwwroot" folder nested deeper is not
                // found.
                String[] subDirs = Directory.GetDirectories(progr_loc);
                String folderAdmin;
                foreach (String subDir in subDirs )
                {
                    // The match is case-insensitive and needs only a prefix. For example,
                    // "WWWRoot2" matches.
                    if (Path.GetFileName(subDir).ToLower().StartsWith("wwwroot"))
                    {
                        // Adds a separator only when one is missing, so the admin path never gets
                        // a doubled backslash.
                        folderAdmin = subDir +(subDir.EndsWith("\\")?"admin":"\\admin");
                        // GetFiles counts only the files directly inside admin, not files in its
                        // subfolders. Ten files or fewer does not count as an install.
                        if (Directory.Exists(subDir + "\\admin") && Directory.GetFiles(folderAdmin).Length > 10)
                        {
                            foundOldVersionInstalled = true;
                            // One matching folder is enough, so the search stops at the first one.
                            break;
                        }
                    }
                }
            }
            // The server configuration object is built only when an older install was found.
            // Otherwise it stays null and the server list update below is skipped.
            if (foundOldVersionInstalled)
            {
                // First attempt to build the configuration. Any exception only marks isFine false,
                // which triggers the registration step below.
                try
                {
                    //------------------------create the interface to access the registry. each time it starts ----------

                    ultiDevWebServerPro = new UltiDevWebServerProConfig();
                    // The registration helper is not run when this first attempt succeeds.
                    isFine = true;
                }
                catch
                {
                    isFine = false;
                }
                try
                {
                    // If the configuration could not be built, the registration helper runs
                    // elevated through the "runas" verb, and this constructor blocks until it
                    // exits. If the user declines the elevation prompt, Start throws, the catch
                    // below shows the error, and isFine becomes false.
                    if (!isFine)
                    {
                        // Start the process with the info we specified.
                        // Call WaitForExit and then the using statement will close.
                        ProcessStartInfo psInfo = new ProcessStartInfo();
                        // The file name has no folder part, so the system resolves it when
                        // starting the process.
                        psInfo.FileName = "RegisterUltiDevWebServicePro.exe";
                        psInfo.Verb = "runas";
                        Process prStart = new Process();
                        prStart.StartInfo = psInfo;
                        prStart.Start();
                        // The wait happens on the UI thread before the form has loaded, so nothing
                        // is shown until the helper exits.
                        prStart.WaitForExit();
                    }
                    // Drops any earlier instance so that only the object built after registration
                    // is kept.
                    if (ultiDevWebServerPro != null)
                    { ultiDevWebServerPro = null; }
                    // The configuration is built again after registration. If it still throws, the
                    // catch below sets isFine to false.
                    ultiDevWebServerPro = new UltiDevWebServerProConfig();
                }
                catch (Exception ex)
                {
                    // Construction continues after this message, and the server merge below is
                    // then skipped because isFine is false.
                    MessageBox.Show("Failed to register applications on Ultidev Severe. Error 1110151726. Details:! " + ex.Message);
                    isFine = false;
                }
            }
            else
            {
                // With no older install, isFine is true but ultiDevWebServerPro stays null, so the
                // merge is still skipped.
                isFine = true;
            }
            //----------now will check if there is INFMATO Server List data in the register. If nothing is found, will
            System.Collections.IDictionaryEnumerator isrv;
            try
            {
                // Merges the locally registered servers into the saved list only when the
                // configuration object exists and nothing above failed.
                if (isFine && ultiDevWebServerPro != null)
                {
                    // The enumerator's values are read as serverInfo entries by updateServerList.
                    isrv = ultiDevWebServerPro.ralvavanServerList.GetEnumerator();
                    // updateServerList loads the settings file itself before merging, and it saves
                    // the file when done.
                    updateServerList(isrv);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown and swallowed, so the form is still created with whatever list
                // was saved before.
                MessageBox.Show("Severe error #1109160915. Details:" + ex.Message);
            }
        }

        /// <summary>
        /// Handles form_browser.noteLaunch, which is wired on the first load. It brings the
        /// notebook window to the front.
        /// </summary>
        private void form_browser_noteLaunch()
        {
            form_note.Show();
            form_note.Activate();
        }

        /// <summary>
        /// Handles the notebook's request to pick a server by showing this list window.
        /// </summary>
        private void form_note_selectServerFromList()
        {            
            this.Show();
            this.Activate();
        }
        /// <summary>
        /// Builds the tools folder under the native Program Files folder and ends it with a
        /// backslash. Callers append a relative path and pass the result through
        /// get_program_location for the x86 fallback.
        /// </summary>
        private string toolFolder()
        {
            String progr_loc = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            return progr_loc + @"\Ralvavan\One Album Server\Tools\";
        }


        /// <summary>
        /// Only raises the static refresh flag on Form1. No refresh is done here.
        /// </summary>
        private void form_browser_noteDeletedEvent(string NoteID)
        {
            BelreTra.Form1.RefreshFlg = true;
        }

        /// <summary>
        /// Same as for deletion: it only sets the shared refresh flag after the reminder window
        /// adds a note.
        /// </summary>
        private void form_browser_noteAddedEvent(string NoteID)
        {
            BelreTra.Form1.RefreshFlg = true;
        }

        /// <summary>
        /// Forwards the note id from the reminder window to the notebook, which loads that note's
        /// page.
        /// </summary>
        private void form_browser_requestBelreTra(string noteID)
        {
            form_note.loadANotePage(noteID);
        }

        /// <summary>
        /// Brings the reminder window up when the notebook asks for it.
        /// </summary>
        private void form_note_requestRalvavanBrowserPopUpEvent()
        {
            form_browser.Activate();
            form_browser.Show();

        }

        /// <summary>
        /// After an account change, it only marks the notebook for refresh.
        /// </summary>
        private void form_browser_changeAccount()
        {
            BelreTra.Form1.RefreshFlg = true;
        }

       
        /// <summary>
        /// After a logout, it likewise only sets the notebook's refresh flag.
        /// </summary>
        private void form_browser_logout()
        {
            BelreTra.Form1.RefreshFlg = true;
        }

    

        /// <summary>
        /// Forwards both ids from the notebook to the reminder window's noteInquiry.
        /// </summary>
        private void form_note_findReminders(string noteID, string globalID)
        {
            this.form_browser.noteInquiry(noteID, globalID);
        }

        private void checkBox_popup_CheckStateChanged(object sender, EventArgs e)
        {
            // The checkbox means "do not pop up", so the saved flag is its inverse: checked stores
            // "false", unchecked stores "true".
            UserSetting.UserSetting.autoPopupServerList = checkBox_popup.Checked == true ? "false":"true";
            // Written at once, so the choice persists even if the user never presses Done.
            UserSetting.UserSetting.saveSettingToFile();
        }
        /// <summary>
        /// Gets the drive of given location file or folder 
        /// </summary>
        /// <param name="progf"></param>
        /// <returns>Returns the drive location</returns>
        public static String get_program_location(string progf)
        {
            // Returns "" for a relative path, or for a path found neither as given nor under the
            // x86 Program Files folder.
            if (!Path.IsPathRooted(progf))
            {
                // A relative path is never resolved against any folder.
                return "";
            }
            //try to identify executable file location is not in Programe files
            if (!File.Exists(progf) && !Directory.Exists(progf))
                {
                // it is proabbly on the x86 OS
                string progfx86 = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                // If the path is missing, the ProgramFiles prefix is swapped for
                // ProgramFiles(x86). Example: "C:\Program Files\Ralvavan\...\X.exe" is retried as
                // "C:\Program Files (x86)\Ralvavan\...\X.exe".
                string progf32 = System.Environment.GetEnvironmentVariable("ProgramFiles");
                // Replace is case-sensitive. The prefix is swapped only when the path contains the
                // ProgramFiles value exactly as the environment spells it.
                progf = progf.Replace(progf32, progfx86);
                // On a second miss the result is "", just as for a relative path.
                try
                {
                    if (!File.Exists(progf) && !Directory.Exists(progf)) { return ""; }
                }
                catch
                {
                    return "";
                }
            }
            // An existing path is returned unchanged. A swapped path is returned only after it has
            // been found.
            return progf;
        }

        private void KillOldRalvavanFileSync()
        {
            // GetProcessesByName takes the name without ".exe". A kill that fails, for example
            // because the process already exited, is ignored.
            Process[] ps = Process.GetProcessesByName("Ralvavan File Sync");
            // Every matching process is targeted, whoever started it.
            foreach (Process p in ps)
            {
                try
                {
                    p.Kill();
                }
                catch { }
            }
        }

        /// <summary>
        /// Handles the reminder window's request to select a server by showing this list.
        /// </summary>
        private void form_browser_selectServerEvent()
        {
            this.Show();
            this.Activate();
        }
        /// <summary>
        /// User Clicked on Account Button
        /// </summary>
        private void form_browser_accountSelectClickEvent()
        {
            // launch the LocalRalvavanAccounts.exe if present
            string path = System.Windows.Forms.Application.StartupPath + @"\";
            // The accounts tool is looked for only next to this application's executable.
            string program_loc = path + @"LocalRalvavanAccounts.exe";

            if (System.IO.File.Exists(program_loc))
            {

                try
                {
                    // The current server's SQL type is passed in quotes as the only command-line
                    // argument.
                    Process p = Process.Start(program_loc, "\"" + UserSetting.UserSetting.CurrentServerSQLType.ToString() + "\"");
                    // Dispose only releases this handle. The started process keeps running.
                    p.Dispose();
                }
                catch { }

            }
        }
        /// <summary>
        /// This method checks if the give name of process name is a process launched by ralvavan lorreLix.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private Boolean isRalvavanProcess(String name)
        {
            // ProcessName has no ".exe" extension, so matching is a plain substring search of this
            // list. A name counts when it appears anywhere in the list, including inside a longer
            // entry.
            String ralvavanProcesses = "Ralvavan File Sync.exe, ralvavan_browser2.exe, BelreTra.exe, " +
                "Ralvavan_Update_Check.exe thumbnails_spinOff.exe, FenneTro.exe, PSImport.exe, " +
                "Ralvavan Folder Scanner_Local.exe, PSBGui.exe, PSBackup RALVAVAN.FlashMessage.exe, "+
            "LocalRalvavanAccounts.exe, RALVAVAN_QuickNote.exe, Portfolio.exe, Ralvavan lorreLix.exe, RegisterCassiniWebServices.exe";
            // The match is a case-sensitive substring test. For example, ProcessName "BelreTra" is
            // found inside "BelreTra.exe, ", but "belretra" is not.
            if (ralvavanProcesses.IndexOf(name) > -1) { return true; }
            return false;
        }

        /// <summary>
        /// Ends every running process whose name matches isRalvavanProcess, other than this one.
        /// This includes other copies of "Ralvavan lorreLix", so call it only on the way out.
        /// </summary>
        private void kill_RalvavanProcesses()
        {
            // Takes a snapshot of every process on the machine. Each one is tested and killed
            // separately.
            Process[] ps = Process.GetProcesses();
            foreach (Process p in ps)
            {
                try
                {
                    // The current id is compared so this process is not killed. Errors such as
                    // access denied or an already exited process are swallowed one process at a
                    // time.
                    if (isRalvavanProcess(p.ProcessName) && p.Id != Process.GetCurrentProcess().Id)
                        p.Kill();
                }
                catch
                {
                }
            }
        }

        #region MainForm_licenseForm
        /// <summary>
        /// A newly granted licence takes effect only after a restart. The app exits only if the
        /// user agrees.
        /// </summary>
        private void licenseform_validLicenseEvent(bool granted)
        {
            // Only a granted licence changes anything. A refusal is ignored here.
            if (granted == true)
            {
                // The menu text shows the licence holder at once, even if the user then chooses to
                // stay running.
                activateLicenseToolStripMenuItem.Text = "License to:" + licenseform.grantedTo();
                // Stops the reminder window's reminder form from nagging and hides it before the
                // restart prompt.
                form_browser.form4.stopNagging();
                form_browser.form4.Visible = false;
                licenseform.Visible = false;
                DialogResult r = System.Windows.Forms.MessageBox.Show("Valid license verified. " +
                    "The application needs to restart for the license to take effect. " +
                    "This application needs to exit. Please relaunch from Start > All Programs > RALVAVAN. Is it OK to exit now?", "Restart Application Request", System.Windows.Forms.MessageBoxButtons.YesNo);
                // Answering No leaves the app running with the old licence state until the next
                // start.
                if (r == System.Windows.Forms.DialogResult.Yes)
                {
                    System.Windows.Forms.Application.Exit();
                }
            }
        }

        /// <summary>
        /// Overload without a parameter. It hides the licence form, stops its timer and shows the
        /// holder in the menu, with no restart prompt.
        /// </summary>
        private void licenseform_validLicenseEvent()
        {
            licenseform.Visible = false;
            licenseform.timer.Enabled = false;
            activateLicenseToolStripMenuItem.Text = "License to:" + licenseform.grantedTo();
        }
        #endregion

        /// <summary>
        /// After a login, both windows reload their web content and the reminder window comes to
        /// the front.
        /// </summary>
        private void accountForm_loginOk()
        {
            form_browser.RefreshWeb();
            form_browser.Show();
            form_browser.Activate();
            form_note.RefreshWeb();
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Disposing the container also disposes the tray icon and context menu created with it
            // in InitializeComponent.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #region Windows_Form_designer_code
        /// <summary>
        /// Holds the tray icon and context menu, so Dispose releases them together.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the contents of this method with the code editor
        /// </summary>
        private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_Main));
      this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
      this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.loginToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem1_browser = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem1_notebook = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.toolBoxToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.activateLicenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.versionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.quitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.button_addNewServer = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.button_RemoveServer = new System.Windows.Forms.Button();
      this.panel_newServer = new System.Windows.Forms.Panel();
      this.linkLabel1 = new System.Windows.Forms.LinkLabel();
      this.richTextBox1 = new System.Windows.Forms.RichTextBox();
      this.textBox_serverName = new System.Windows.Forms.TextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.button_newServerCancel = new System.Windows.Forms.Button();
      this.button_newServerOk = new System.Windows.Forms.Button();
      this.label3 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.textBox_serverURL = new System.Windows.Forms.TextBox();
      this.listView1 = new System.Windows.Forms.ListView();
      this.textBox_selectedURL = new System.Windows.Forms.TextBox();
      this.button_done = new System.Windows.Forms.Button();
      this.panel1 = new System.Windows.Forms.Panel();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.label_currentServer = new System.Windows.Forms.Label();
      this.button_connect = new System.Windows.Forms.Button();
      this.label5 = new System.Windows.Forms.Label();
      this.checkBox_popup = new System.Windows.Forms.CheckBox();
      this.contextMenuStrip1.SuspendLayout();
      this.panel_newServer.SuspendLayout();
      this.panel1.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // notifyIcon1
      // 
      this.notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
      this.notifyIcon1.BalloonTipText = "Right click...";
      this.notifyIcon1.BalloonTipTitle = "RALVAVAN Center";
      this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
      this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
      this.notifyIcon1.Text = "Welcome to Ralvavan, loading...";
      this.notifyIcon1.Visible = true;
      this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseDoubleClick);
      // 
      // contextMenuStrip1
      // 
      this.contextMenuStrip1.BackColor = System.Drawing.Color.WhiteSmoke;
      this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loginToolStripMenuItem,
            this.toolStripMenuItem1_browser,
            this.toolStripMenuItem1_notebook,
            this.toolStripSeparator1,
            this.toolBoxToolStripMenuItem,
            this.activateLicenseToolStripMenuItem,
            this.versionToolStripMenuItem,
            this.quitToolStripMenuItem});
      this.contextMenuStrip1.Name = "contextMenuStrip1";
      this.contextMenuStrip1.Size = new System.Drawing.Size(233, 186);
      this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
      // 
      // loginToolStripMenuItem
      // 
      this.loginToolStripMenuItem.BackColor = System.Drawing.Color.Transparent;
      this.loginToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.loginToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("loginToolStripMenuItem.Image")));
      this.loginToolStripMenuItem.Name = "loginToolStripMenuItem";
      this.loginToolStripMenuItem.Size = new System.Drawing.Size(232, 22);
      this.loginToolStripMenuItem.Text = "Select an RALVAVAN Server";
      this.loginToolStripMenuItem.Click += new System.EventHandler(this.loginToolStripMenuItem_Click);
      // 
      // toolStripMenuItem1_browser
      // 
      this.toolStripMenuItem1_browser.BackColor = System.Drawing.Color.LemonChiffon;
      this.toolStripMenuItem1_browser.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItem1_browser.Image")));
      this.toolStripMenuItem1_browser.Name = "toolStripMenuItem1_browser";
      this.toolStripMenuItem1_browser.Size = new System.Drawing.Size(232, 22);
      this.toolStripMenuItem1_browser.Text = "RALVAVAN Reminders";
      this.toolStripMenuItem1_browser.Click += new System.EventHandler(this.toolStripMenuItem1_browser_Click);
      // 
      // toolStripMenuItem1_notebook
      // 
      this.toolStripMenuItem1_notebook.BackColor = System.Drawing.Color.LavenderBlush;
      this.toolStripMenuItem1_notebook.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItem1_notebook.Image")));
      this.toolStripMenuItem1_notebook.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.toolStripMenuItem1_notebook.Name = "toolStripMenuItem1_notebook";
      this.toolStripMenuItem1_notebook.Size = new System.Drawing.Size(232, 22);
      this.toolStripMenuItem1_notebook.Text = "RALVAVAN NoteBook";
      this.toolStripMenuItem1_notebook.Click += new System.EventHandler(this.toolStripMenuItem1_notebook_Click);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.BackColor = System.Drawing.Color.WhiteSmoke;
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(229, 6);
      // 
      // toolBoxToolStripMenuItem
      // 
      this.toolBoxToolStripMenuItem.BackColor = System.Drawing.Color.Transparent;
      this.toolBoxToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("toolBoxToolStripMenuItem.Image")));
      this.toolBoxToolStripMenuItem.Name = "toolBoxToolStripMenuItem";
      this.toolBoxToolStripMenuItem.Size = new System.Drawing.Size(232, 22);
      this.toolBoxToolStripMenuItem.Text = "RALVAVAN Utilities";
      this.toolBoxToolStripMenuItem.Click += new System.EventHandler(this.toolBoxToolStripMenuItem_Click);
      // 
      // activateLicenseToolStripMenuItem
      // 
      this.activateLicenseToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("activateLicenseToolStripMenuItem.Image")));
      this.activateLicenseToolStripMenuItem.Name = "activateLicenseToolStripMenuItem";
      this.activateLicenseToolStripMenuItem.Size = new System.Drawing.Size(232, 22);
      this.activateLicenseToolStripMenuItem.Text = "License to: [Evaluation]";
      this.activateLicenseToolStripMenuItem.Click += new System.EventHandler(this.activateLicenseToolStripMenuItem_Click_1);
      // 
      // versionToolStripMenuItem
      // 
      this.versionToolStripMenuItem.Name = "versionToolStripMenuItem";
      this.versionToolStripMenuItem.Size = new System.Drawing.Size(232, 22);
      this.versionToolStripMenuItem.Text = "Version:";
      this.versionToolStripMenuItem.Click += new System.EventHandler(this.versionToolStripMenuItem_Click);
      // 
      // quitToolStripMenuItem
      // 
      this.quitToolStripMenuItem.BackColor = System.Drawing.Color.WhiteSmoke;
      this.quitToolStripMenuItem.ForeColor = System.Drawing.Color.Black;
      this.quitToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("quitToolStripMenuItem.Image")));
      this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
      this.quitToolStripMenuItem.Size = new System.Drawing.Size(232, 22);
      this.quitToolStripMenuItem.Text = "Quit";
      this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
      // 
      // button_addNewServer
      // 
      this.button_addNewServer.Cursor = System.Windows.Forms.Cursors.Hand;
      this.button_addNewServer.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.button_addNewServer.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.button_addNewServer.Location = new System.Drawing.Point(160, 266);
      this.button_addNewServer.Name = "button_addNewServer";
      this.button_addNewServer.Size = new System.Drawing.Size(152, 24);
      this.button_addNewServer.TabIndex = 6;
      this.button_addNewServer.Text = "Add a New Server Location";
      this.button_addNewServer.Click += new System.EventHandler(this.button_addNewServer_Click);
      // 
      // label1
      // 
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label1.Location = new System.Drawing.Point(16, 64);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(280, 26);
      this.label1.TabIndex = 5;
      this.label1.Text = "2. Your Server List ( click to connect):";
      // 
      // button_RemoveServer
      // 
      this.button_RemoveServer.Cursor = System.Windows.Forms.Cursors.Hand;
      this.button_RemoveServer.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.button_RemoveServer.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.button_RemoveServer.Location = new System.Drawing.Point(160, 312);
      this.button_RemoveServer.Name = "button_RemoveServer";
      this.button_RemoveServer.Size = new System.Drawing.Size(152, 23);
      this.button_RemoveServer.TabIndex = 9;
      this.button_RemoveServer.Text = "Remove a Server Location";
      this.button_RemoveServer.Click += new System.EventHandler(this.button_RemoveServer_Click);
      // 
      // panel_newServer
      // 
      this.panel_newServer.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
      this.panel_newServer.Controls.Add(this.linkLabel1);
      this.panel_newServer.Controls.Add(this.richTextBox1);
      this.panel_newServer.Controls.Add(this.textBox_serverName);
      this.panel_newServer.Controls.Add(this.label4);
      this.panel_newServer.Controls.Add(this.button_newServerCancel);
      this.panel_newServer.Controls.Add(this.button_newServerOk);
      this.panel_newServer.Controls.Add(this.label3);
      this.panel_newServer.Controls.Add(this.label2);
      this.panel_newServer.Controls.Add(this.textBox_serverURL);
      this.panel_newServer.Location = new System.Drawing.Point(16, 64);
      this.panel_newServer.Name = "panel_newServer";
      this.panel_newServer.Size = new System.Drawing.Size(320, 271);
      this.panel_newServer.TabIndex = 10;
      this.panel_newServer.Visible = false;
      // 
      // linkLabel1
      // 
      this.linkLabel1.AutoSize = true;
      this.linkLabel1.LinkColor = System.Drawing.Color.Black;
      this.linkLabel1.Location = new System.Drawing.Point(106, 248);
      this.linkLabel1.Name = "linkLabel1";
      this.linkLabel1.Size = new System.Drawing.Size(62, 13);
      this.linkLabel1.TabIndex = 12;
      this.linkLabel1.TabStop = true;
      this.linkLabel1.Text = "Online Help";
      this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
      // 
      // richTextBox1
      // 
      this.richTextBox1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
      this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.richTextBox1.ForeColor = System.Drawing.Color.Black;
      this.richTextBox1.Location = new System.Drawing.Point(16, 216);
      this.richTextBox1.Name = "richTextBox1";
      this.richTextBox1.Size = new System.Drawing.Size(293, 40);
      this.richTextBox1.TabIndex = 11;
      this.richTextBox1.Text = "Need help? Visit the chapter \"Connect to another RALVAVAN PC/Server\" in the follow" +
          "ing link:";
      // 
      // textBox_serverName
      // 
      this.textBox_serverName.Location = new System.Drawing.Point(24, 32);
      this.textBox_serverName.Name = "textBox_serverName";
      this.textBox_serverName.Size = new System.Drawing.Size(262, 20);
      this.textBox_serverName.TabIndex = 0;
      this.textBox_serverName.Text = "[server nickname]";
      // 
      // label4
      // 
      this.label4.Location = new System.Drawing.Point(48, 80);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(222, 40);
      this.label4.TabIndex = 10;
      this.label4.Text = "Examples:  http://localhost:1234/,  http://funalbum.vendor.example/,  http://[compu" +
          "ter name]:[port number]/.";
      // 
      // button_newServerCancel
      // 
      this.button_newServerCancel.Cursor = System.Windows.Forms.Cursors.Hand;
      this.button_newServerCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.button_newServerCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.button_newServerCancel.Location = new System.Drawing.Point(186, 160);
      this.button_newServerCancel.Name = "button_newServerCancel";
      this.button_newServerCancel.Size = new System.Drawing.Size(72, 24);
      this.button_newServerCancel.TabIndex = 9;
      this.button_newServerCancel.Text = "Cancel";
      this.button_newServerCancel.Click += new System.EventHandler(this.button_newServerCancel_Click);
      // 
      // button_newServerOk
      // 
      this.button_newServerOk.BackColor = System.Drawing.SystemColors.Control;
      this.button_newServerOk.Cursor = System.Windows.Forms.Cursors.Hand;
      this.button_newServerOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.button_newServerOk.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.button_newServerOk.Location = new System.Drawing.Point(48, 160);
      this.button_newServerOk.Name = "button_newServerOk";
      this.button_newServerOk.Size = new System.Drawing.Size(72, 24);
      this.button_newServerOk.TabIndex = 8;
      this.button_newServerOk.Text = "Ok";
      this.button_newServerOk.UseVisualStyleBackColor = false;
      this.button_newServerOk.Click += new System.EventHandler(this.button_newServerOk_Click);
      // 
      // label3
      // 
      this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label3.Location = new System.Drawing.Point(8, 64);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(200, 56);
      this.label3.TabIndex = 3;
      this.label3.Text = "Server address:";
      // 
      // label2
      // 
      this.label2.BackColor = System.Drawing.Color.Transparent;
      this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label2.Location = new System.Drawing.Point(8, 8);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(160, 23);
      this.label2.TabIndex = 2;
      this.label2.Text = "Name this server:";
      // 
      // textBox_serverURL
      // 
      this.textBox_serverURL.Location = new System.Drawing.Point(24, 128);
      this.textBox_serverURL.Name = "textBox_serverURL";
      this.textBox_serverURL.Size = new System.Drawing.Size(262, 20);
      this.textBox_serverURL.TabIndex = 1;
      this.textBox_serverURL.Text = "[server URL]";

      // 
      // listView1
      // 
      this.listView1.FullRowSelect = true;
      this.listView1.LabelEdit = true;
      this.listView1.Location = new System.Drawing.Point(16, 96);
      this.listView1.Name = "listView1";
      this.listView1.Size = new System.Drawing.Size(320, 128);
      this.listView1.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this.listView1.TabIndex = 11;
      this.listView1.UseCompatibleStateImageBehavior = false;
      this.listView1.View = System.Windows.Forms.View.Details;
      // 
      // textBox_selectedURL
      // 
      this.textBox_selectedURL.Location = new System.Drawing.Point(16, 240);
      this.textBox_selectedURL.Name = "textBox_selectedURL";
      this.textBox_selectedURL.Size = new System.Drawing.Size(320, 20);
      this.textBox_selectedURL.TabIndex = 12;
      this.textBox_selectedURL.Text = "[selected server URL]";
      // 
      // button_done
      // 
      this.button_done.BackColor = System.Drawing.SystemColors.Control;
      this.button_done.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.button_done.Location = new System.Drawing.Point(16, 312);
      this.button_done.Name = "button_done";
      this.button_done.Size = new System.Drawing.Size(56, 23);
      this.button_done.TabIndex = 13;
      this.button_done.Text = "Done";
      this.button_done.UseVisualStyleBackColor = false;
      this.button_done.Click += new System.EventHandler(this.button_done_Click);
      // 
      // panel1
      // 
      this.panel1.AutoScroll = true;
      this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(255)))), ((int)(((byte)(153)))));
      this.panel1.Controls.Add(this.panel_newServer);
      this.panel1.Controls.Add(this.groupBox1);
      this.panel1.Controls.Add(this.button_connect);
      this.panel1.Controls.Add(this.label1);
      this.panel1.Controls.Add(this.listView1);
      this.panel1.Controls.Add(this.textBox_selectedURL);
      this.panel1.Controls.Add(this.button_done);
      this.panel1.Controls.Add(this.button_addNewServer);
      this.panel1.Controls.Add(this.button_RemoveServer);
      this.panel1.Location = new System.Drawing.Point(10, 28);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(351, 353);
      this.panel1.TabIndex = 14;
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.label_currentServer);
      this.groupBox1.Location = new System.Drawing.Point(8, 8);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(328, 44);
      this.groupBox1.TabIndex = 16;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "1. You are currently connected to server:";
      // 
      // label_currentServer
      // 
      this.label_currentServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label_currentServer.Location = new System.Drawing.Point(24, 16);
      this.label_currentServer.Name = "label_currentServer";
      this.label_currentServer.Size = new System.Drawing.Size(272, 23);
      this.label_currentServer.TabIndex = 0;
      this.label_currentServer.Text = "[not selected]";
      // 
      // button_connect
      // 
      this.button_connect.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
      this.button_connect.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.button_connect.Location = new System.Drawing.Point(16, 266);
      this.button_connect.Name = "button_connect";
      this.button_connect.Size = new System.Drawing.Size(112, 23);
      this.button_connect.TabIndex = 14;
      this.button_connect.Text = "Connect To Server";
      this.button_connect.UseVisualStyleBackColor = false;
      this.button_connect.Click += new System.EventHandler(this.button_connect_Click);
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label5.Location = new System.Drawing.Point(69, 8);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(187, 17);
      this.label5.TabIndex = 16;
      this.label5.Text = "Select an RALVAVAN server";
      // 
      // checkBox_popup
      // 
      this.checkBox_popup.AutoSize = true;
      this.checkBox_popup.Location = new System.Drawing.Point(24, 396);
      this.checkBox_popup.Name = "checkBox_popup";
      this.checkBox_popup.Size = new System.Drawing.Size(225, 17);
      this.checkBox_popup.TabIndex = 17;
      this.checkBox_popup.Text = "Do not pop up automatically during startup";
      this.checkBox_popup.UseVisualStyleBackColor = true;
      // 
      // Form_Main
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(173)))), ((int)(((byte)(217)))), ((int)(((byte)(132)))));
      this.ClientSize = new System.Drawing.Size(376, 456);
      this.Controls.Add(this.checkBox_popup);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.panel1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.Name = "Form_Main";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "RALVAVAN Server Selection";
      this.Load += new System.EventHandler(this.Form_Main_Load);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_Main_FormClosing);
      this.contextMenuStrip1.ResumeLayout(false);
      this.panel_newServer.ResumeLayout(false);
      this.panel_newServer.PerformLayout();
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.groupBox1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Hides the tray context menu when the pointer leaves the form.
        /// </summary>
        private void Form_Main_MouseLeave(object sender, EventArgs e)
        {
            contextMenuStrip1.Visible = false;
        }

        /// <summary>
        /// What happens depends on CloseReason. A user close hides the window, an exit or shutdown
        /// stops the helpers, and any other reason stops them only if Ctrl is held.
        /// </summary>
        private void Form_Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing from the title bar hides the form instead of closing it. This keeps the tray
            // icon and the child windows alive.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling keeps the form and its handlers alive, so the tray menu can show it
                // again.
                e.Cancel = true;
                this.Visible = false;
                return;
            }
            else if (e.CloseReason == CloseReason.ApplicationExitCall || e.CloseReason == CloseReason.WindowsShutDown)
            {

                // On Application.Exit or shutdown, the file sync helper is first asked to quit
                // through remoting, and then the remaining helper processes are killed. Errors are
                // ignored so the exit itself is never blocked.
                try
                {
                    // Client_quit returns null when the helper cannot be reached. In that case the
                    // kill below is the only way it stops.
                    FileSyncInterface fsi = FileSyncRemotable.Client_quit();
                    if (fsi != null)
                    {
                        fsi.quit();
                    }
                    // Kills every listed helper other than this process, including any the quit
                    // request did not end.
                    kill_RalvavanProcesses();
                }
                catch { }
            }
            else
            {
                // For any other close reason, helpers are stopped only when Ctrl is held. The tray
                // icon is removed first.
                if (System.Windows.Forms.Control.ModifierKeys == Keys.Control)
                {
                    // The tray icon is hidden before it is disposed, so it does not stay in the
                    // tray.
                    notifyIcon1.Visible = false;
                    notifyIcon1.Dispose();
                    try
                    {
                        // Names are given without ".exe". One try block covers all three loops, so
                        // a failed kill skips the rest of the loops.
                        foreach (Process p in Process.GetProcessesByName("RalvavanBrowser"))
                        {
                            p.Kill();
                        }
                        foreach (Process p in Process.GetProcessesByName("Ralvavan File Sync"))
                        {
                            p.Kill();
                        }
                        foreach (Process p in Process.GetProcessesByName("LocalRalvavanAccounts"))
                        {
                            p.Kill();
                        }
                    }
                    catch { }
                }
            }
        }

        private void Form_Main_Load(System.Object sender, System.EventArgs e)
        {
            // Runs again whenever the list must be rebuilt: after adding a server and from the
            // tray's select-server item. Clear also removes the column, so the column is added
            // back each time. Handlers are attached and the file sync helper started on the first
            // load only.
            bool firstLoad = isFirstLoad;
            // loadSettings sets label_currentServer and currentServerURL from the file before the
            // list is rebuilt.
            loadSettings();
            // Each entry in servers has the URL as its key and the nickname as its value.
            System.Collections.IDictionaryEnumerator i = UserSetting.UserSetting.servers.GetEnumerator();

            // The list is rebuilt from scratch, so entries added or removed since the last load
            // show up correctly.
            listView1.Clear();
            listView1.Columns.Add("Server Nicknames", 296, HorizontalAlignment.Left);

            while (i.MoveNext())
            {
                ListViewItem item = new ListViewItem();
                // The nickname is shown. The URL is kept in Tag, and the connect, remove and
                // rename handlers read it from there.
                item.Text = i.Value.ToString();
                item.Tag = i.Key;
                listView1.Items.Add(item);
            }

            // check to see if valid license.
            if (!licenseform.isValidLicense())
            {
                // check how many evaluation days are left:
                if (licenseform.evaluationDaysLeft() < 0)
                {
                    // the evaluation is over it is time to ask to buy
                    licenseform.Visible = true;
                    // An expired evaluation shows the licence form and brings it to the front. Its
                    // timer state is left as it was.
                    licenseform.Activate();
                }
                else
                {
                    // During a running evaluation, the form is shown but its timer is switched
                    // off.
                    licenseform.Visible = true;
                    licenseform.timer.Enabled = false;
                }
            }
            else
            {
                // With a valid licence, the form stays hidden and the menu shows who holds it.
                licenseform.Visible = false;
                licenseform.timer.Enabled = false;
                activateLicenseToolStripMenuItem.Text = "License to:" + licenseform.grantedTo();
            }
            // ProductVersion comes from the assembly's version attributes.
            versionToolStripMenuItem.Text = "Version: " + Application.ProductVersion;
            licenseform.validLicenseEvent += new MainForm.ValidLicenseEventHandler(licenseform_validLicenseEvent);
            if (firstLoad)
            {
                // These are attached only on the first load, because Form_Main_Load runs again and
                // each reload would add another handler.
                listView1.AfterLabelEdit += new LabelEditEventHandler(listView1_AfterLabelEdit);
                listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
                listView1.DoubleClick += new System.EventHandler(this.listView1_DoubleClick);
            }
            // Only resets the tray tooltip text and makes the icon visible.
            createIconMenuStructure();

            // check if the auto pop up is on or off
            if (firstLoad)
                checkBox_popup.CheckStateChanged+= new EventHandler(checkBox_popup_CheckStateChanged);

            //autopopuplist
            UserSetting.UserSetting.loadSettingFromFile();
            // Lowercased substring test, so "True" and "true" both count as pop up.
            if (UserSetting.UserSetting.autoPopupServerList.ToLower().IndexOf("true") > -1)
            {
                // pop up
                checkBox_popup.Checked = false;
                // The window shows in the taskbar and is fully opaque when pop-up is on.
                ShowInTaskbar = true;
                // Opacity ranges from 0 to 1, and the value 100 is held at 1 (fully opaque).
                // Together with ShowInTaskbar, an opacity of 0 keeps the window unseen at startup.
                this.Opacity = 100;
            }
            else
            {
                // The box is set to match the saved setting. Since its handler is already
                // attached, this change also writes the setting back.
                this.checkBox_popup.Checked = true;
                this.ShowInTaskbar = false;
                // With no taskbar entry and an opacity of 0, the form is hidden from view at
                // startup.
                this.Opacity = 0;
            }
            // The helper is started hidden, and only once per process.
            if (firstLoad)
                launchRALVAVANFileSync(false);

            // The child windows are created only once. Later reloads reuse the same instances.
            if (form_browser == null)
            {
                // Created hidden. It is shown only when a server is connected or a menu item asks
                // for it.
                form_browser = new RalvavanBrowser.Form_browser();
                form_browser.Visible = false;
            }
            if (form_note == null)
            {
                form_note = new BelreTra.Form1();
                // Created hidden, like the reminder window. The tray menu or remoting requests
                // show it.
                form_note.Visible = false;
            }

            // The static flag limits the automatic server check to the first load.
            if (isFirstLoad)
            {
                // The window is hidden before the check, which shows it again only when it needs
                // the user to pick a server.
                isFirstLoad = false;
                this.Visible = false;
                // This runs after both child windows exist, because connecting calls into
                // form_browser.
                checkIfServerIsSelected();
            }


            if (firstLoad)
            {
                // Every event between this form, the two child windows and the remoting endpoint
                // is wired here once. Reloads reuse the same instances, so wiring them again would
                // duplicate each handler.
                form_browser.accountSelectClickEvent += new RalvavanBrowser.Form_browser.AccountSelectClickDelegate(form_browser_accountSelectClickEvent);
                form_browser.selectServerEvent += new RalvavanBrowser.Form_browser.SelectServerEventDelegate(form_browser_selectServerEvent);
                form_note.findReminders += new BelreTra.Form1.FindReminders(form_note_findReminders);
                form_browser.changeAccount += new RalvavanBrowser.Form_browser.ChangeAccount(this.form_browser_changeAccount);
                form_note.requestRalvavanBrowserPopUpEvent +=new BelreTra.Form1.ReQuestRALVAVANBrowserPopUp(form_note_requestRalvavanBrowserPopUpEvent);
                form_browser.requestBelreTra += new RalvavanBrowser.Form_browser.RequestBelreTra(form_browser_requestBelreTra);
                form_browser.noteAddedEvent += new RalvavanBrowser.Form_browser.NoteAddedEvent(form_browser_noteAddedEvent);
                form_browser.noteDeletedEvent += new RalvavanBrowser.Form_browser.NoteDeletedEvent(form_browser_noteDeletedEvent);
                form_browser.noteLaunch +=new RalvavanBrowser.Form_browser.NoteLaunch(form_browser_noteLaunch);
                form_note.selectServerFromList +=new BelreTra.Form1.SelectServerFromList(form_note_selectServerFromList);
                // Remote requests to open a note URL arrive through this event.
                lorreLixRemotable.loadNote += new lorreLixRemotable.LoadNoteDelegate(lorreLixRemotable_loadNote);
                // Remote requests to open the notebook arrive through this event.
                lorreLixRemotable.launchNoteBook += new lorreLixRemotable.LaunchNoteBook(lorreLixRemotable_launchNoteBook);
            }
            
        }

        /// <summary>
        /// Delegate types used to re-invoke the remoting handlers on the UI thread through
        /// Control.Invoke.
        /// </summary>
        private delegate void UISafeCallbackString(string url);
        private delegate void UISafeCallbackVoid();
        /// <summary>
        /// Remoting calls arrive off the UI thread. Invoke re-enters this method on the UI thread
        /// and blocks the caller until it finishes.
        /// </summary>
        void lorreLixRemotable_loadNote(string url)
        {

            // InvokeRequired is true when the call comes from a remoting thread rather than the
            // thread that created this form.
            if (this.InvokeRequired)
            {
                UISafeCallbackString d = new UISafeCallbackString(lorreLixRemotable_loadNote);
                // It's on a different thread, so use Invoke.
                this.Invoke(d, new Object[] { url });
                // The marshalled call has already shown the note, so this thread stops here.
                return;
            }
            else
            {
                // Creates the notebook if a remote request arrives before Form_Main_Load has made
                // one.
                if (this.form_note == null)
                {
                    form_note = new Form1();
                }
                
            }

            this.form_note.Show();
            this.form_note.Activate();

            // The page is loaded after the window is shown and activated.
            form_note.loadPage(url);
        }

        /// <summary>
        /// Same marshalling pattern as loadNote, with no argument.
        /// </summary>
        void lorreLixRemotable_launchNoteBook()
        {
            // The delegate is built on every call, but it is used only when the call came from
            // another thread.
            UISafeCallbackVoid d = new UISafeCallbackVoid(lorreLixRemotable_launchNoteBook);
            if (this.InvokeRequired)
            {
                // It's on a different thread, so use Invoke.
                this.Invoke(d );
                // The UI-thread call has done the work, so the calling thread stops here.
                return;
            }
            // It's on the same thread, no need for Invoke
            if (this.form_note == null)
            {
                form_note = new Form1();
            }

            this.form_note.Show();
            this.form_note.Activate();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. AutoReset false makes it
        /// fire once, 3000 ms after the helper is started. This gives the new process time before
        /// it is asked to show its window.
        /// </summary>
        private void RalvavanFileSync_notShown()
        {
            // The handler is attached every time this method runs, and the timer is started again
            // with the same settings.
            this.timer2.Elapsed += new ElapsedEventHandler(timer2_Elapsed);
            timer2.AutoReset = false;
            timer2.Interval = 3000;
            timer2.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the message below is shown from that thread and not
        /// from the UI thread.
        /// </summary>
        private void timer2_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Null means the helper could not be reached through remoting.
            FileSyncInterface fsi = FileSyncRemotable.Client_showUI();
            // With no reachable helper, the user is told, and no showUI call is made.
            if (fsi == null)
            {
                MessageBox.Show("Fail to bring up the RALVAVAN File Sync window. Please make sure RALVAVAN File Sync is running. " + "Issue:#0903241947");
                return;
            }
            try
            {
                // Passes false, the same flag the helper was started with. Any failure in the
                // remote call is ignored.
                fsi.showUI(false);
            }
            catch { }
        }
        /// <summary>
        /// This function is used to check the authorized server is selected
        /// </summary>
        bool checkIfServerIsSelected()
        {
            // There are four cases. With more than one server, a saved URL found in the list
            // connects directly, and a saved URL missing from the list or no saved URL prompts the
            // user. Exactly one server connects to it automatically. An empty list returns false
            // without showing anything.
            if (listView1.Items.Count > 1)
            {
                // The marker text is compared in lower case, so any casing of "[not selected]"
                // counts as none.
                if (currentServerURL != null && currentServerURL !="" && currentServerURL.ToLower() != "[not selected]")
                {
                    // The saved URL is looked up as stored. saveSettings stores it in lower case,
                    // which is the case of the keys.
                    if (UserSetting.UserSetting.servers.ContainsKey(currentServerURL))
                    {
                        // The string overload connects without selecting a row or changing
                        // label_currentServer.
                        SetServer(currentServerURL);
                        return true;
                    }
                    else
                    {
                        // The list window is shown before the message, so the user can act on it
                        // right away.
                        this.Visible = true;
                        MessageBox.Show("You have not select an RALVAVAN server. Please select a server from the list (in the small green dialogbox).");
                        return false;
                    }
                }
                else
                {
                    if (listView1.Items.Count > 0)
                    {
                        this.Visible = true;
                        MessageBox.Show("You have not select an RALVAVAN server. Please select a server from the list (in the small green dialogbox).");
                    }
                    // Returns false whether or not a prompt was shown.
                    return false;
                }
            }
            else if (listView1.Items.Count == 1)
            {
                // only one server in the list, so we auto connect to it
                listView1.Items[0].Selected = true;
                // The sender is this form and the EventArgs is null. Neither is read on the way to
                // SetServer.
                button_connect_Click(this, null);
                return true;
            }
            // Reached only with an empty list. The form stays hidden.
            return false;
        }

        /// <summary>
        /// Resets the tray tooltip from its loading text and keeps the icon visible.
        /// </summary>
        public void createIconMenuStructure()
        {
            notifyIcon1.Text = "Right-click to see menu";
            notifyIcon1.Visible = true;
        }



        /// <summary>
        /// Event-style overload. It acts only when exactly one row is selected and connects to that
        /// row's Tag URL.
        /// </summary>
        private void SetServer(object sender, System.EventArgs e)
        {
            if (listView1.SelectedItems.Count == 1)
            {
                string url = (listView1.SelectedItems[0].Tag).ToString();
                SetServer(url);
            }
        }
        private void SetServer(string url)
        {
            // Null, empty or non-http values are refused before any state changes.
            if (url == "" || url == null || !url.ToLower().StartsWith("http"))
            {
                MessageBox.Show("Issue: The selected RALVAVAN server does not have a valid URL.");
                return;
            }
            // The slash is added first, so "admin/" always lands as a separate path segment.
            if (!url.EndsWith("/"))
            {
                url = url + "/";
            }

                string formaturl;
                if (url.ToLower().IndexOf("http:") > -1)
                {

                    formaturl = url + "admin/";
                    currentServerURL = formaturl;
                    // Stores the same admin address in the shared configuration that other code
                    // reads.
                    Ralvavan.Config.Registry2.serverLocation = formaturl;
                    if (form_browser == null)
                    {
                        // Created here if SetServer runs before Form_Main_Load has made the
                        // window.
                        form_browser = new RalvavanBrowser.Form_browser();
                    }
						// Thumbnails are hidden before ConnectToServer loads the new address.
						form_browser.HideThumbnails();
                    
					// The reminder window loads the admin address and is brought to the front.
					form_browser.ConnectToServer(formaturl);
                    form_browser.Show();
                    form_browser.Activate();
                }
                else
                {
                    // Nothing is changed when the address has no "http:", so the previous
                    // connection stays.
                    MessageBox.Show("The selected server does not a valid http address.");
                    return;
                }
        }

        /// <summary>
        /// Hides the window unless Ctrl is held. With Ctrl held, it removes the tray icon and stops
        /// the helper processes.
        /// </summary>
        private void Form_Main_Closing(object sender, CancelEventArgs e)
        {

            // Holding Ctrl removes the tray icon and kills the browser, file sync and accounts
            // processes. Unlike FormClosing, these kills have no try block.
            if (System.Windows.Forms.Control.ModifierKeys == Keys.Control)
            {
                notifyIcon1.Visible = false;
                notifyIcon1.Dispose();
                foreach (Process p in Process.GetProcessesByName("RalvavanBrowser"))
                {
                    p.Kill();
                }
                foreach (Process p in Process.GetProcessesByName("Ralvavan File Sync"))
                {
                    p.Kill();
                }
                foreach (Process p in Process.GetProcessesByName("LocalRalvavanAccounts"))
                {
                    p.Kill();
                }
            }
            else
            {
                // Without Ctrl, the close is cancelled and the window only hides.
                e.Cancel = true;
                this.Visible = false;
            }
        }

        /// <summary>
        /// The add panel sits over the list. It stays until OK succeeds or Cancel is pressed.
        /// </summary>
        private void button_addNewServer_Click(object sender, System.EventArgs e)
        {
            panel_newServer.Visible = true;
        }

        /// <summary>
        /// Hides the list window and saves the current server and pop-up choice.
        /// </summary>
        private void button_done_Click(object sender, System.EventArgs e)
        {
            this.Visible = false;
            saveSettings();
        }

        #region Menu Event Handlers
        /// <summary>
        /// Selecting a row connects at once, which is the same as pressing Connect.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // With none or several rows selected, nothing happens.
            if (listView1.SelectedItems.Count == 1)
            {
                // The box shows the Tag URL as stored before the connect step runs.
                textBox_selectedURL.Text = listView1.SelectedItems[0].Tag.ToString();
                // The connect handler lowercases the box, connects, and then restores the original
                // text.
                button_connect_Click(sender, e);

                // This receives the URL as restored by the connect handler, not the lowercased
                // form.
                form_browser.updateServerName(textBox_selectedURL.Text);
            }
            else { return; }
            // The reminder window was already shown by the connect handler. This brings it up
            // again.
            form_browser.Show();
            form_browser.Activate();
            // Looks for separate notebook processes, apart from the in-process notebook window.
            Process[] ps = Process.GetProcessesByName("BelreTra");
            if (ps.Length > 0)
            {
                // Notebook processes are ended because they belong to the previous server. The
                // loop stops at the first kill that fails.
                MessageBox.Show("RALVAVAN is switching to a different server. \nRALVAVAN Notebook will be closed. You can relaunch it again from \nRALVAVAN at the Taskbar (System Tray).");
            }
            // Kills the notebook processes found above after the user has been told.
            foreach (Process p in ps)
            {
                try
                {
                    p.Kill();
                }
                catch
                {
                    break;
                }
            }
        }

        private void button_newServerOk_Click(object sender, System.EventArgs e)
        {
            if (textBox_serverURL == null)
            {
                MessageBox.Show("Please enter server address (URL)");
                return;
            }
            else if (!textBox_serverURL.Text.StartsWith(@"http://") || textBox_serverURL.Text.Length < 10)
            {
                MessageBox.Show("The server address is not a valid URL.");
                return;
            }
            // A trailing "/" is added so this key has the same form as the other stored server
            // URLs.
            if (!textBox_serverURL.Text.EndsWith("/"))
            {
                textBox_serverURL.Text = textBox_serverURL.Text + "/";
            }

            // The URL text may already have gained its trailing slash before the name check
            // refuses the entry.
            if (string.IsNullOrEmpty(textBox_serverName.Text))
            {
                MessageBox.Show("Please enter server name.");
                return;
            }

            // The URL, lowercased as every lookup does, is the key and the nickname is the value.
            // Adding a URL that already exists only renames it.
            if (UserSetting.UserSetting.servers.ContainsKey(textBox_serverURL.Text.ToLower()) == false)
            {
                // A new URL is stored with its nickname under the lowercased key.
                UserSetting.UserSetting.servers.Add(textBox_serverURL.Text.ToLower(), textBox_serverName.Text);
            }
            else
            {
                // An existing URL keeps its key, and only the nickname changes.
                UserSetting.UserSetting.servers[textBox_serverURL.Text.ToLower()] = textBox_serverName.Text;
            }
            // Saved before the reload, because Form_Main_Load reads the list back from the file.
            saveSettings();
            // Rebuilds the list view from the updated settings.
            Form_Main_Load(sender, e);
            // Hidden after the reload, so the panel closes only when the add succeeded.
            panel_newServer.Visible = false;
        }

        private void button_newServerCancel_Click(object sender, System.EventArgs e)
        {
            panel_newServer.Visible = false;
        }


        /// <summary>
        /// Removes the one selected server after a Yes answer. Anything other than exactly one
        /// selected row only shows a prompt.
        /// </summary>
        private void button_RemoveServer_Click(object sender, System.EventArgs e)
        {
            if (listView1.SelectedItems.Count == 1)
            {
                // Keys are compared in lower case.
                textBox_selectedURL.Text = listView1.SelectedItems[0].Tag.ToString().ToLower();
                // A URL no longer in the settings is skipped without a message.
                if (UserSetting.UserSetting.servers.ContainsKey(textBox_selectedURL.Text) == true)
                {
                    DialogResult result = MessageBox.Show("Are you sure you want to remove this server?", "Remove an RALVAVAN lorreLix Server", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        UserSetting.UserSetting.servers.Remove(textBox_selectedURL.Text);
                        textBox_selectedURL.Text = "";
                        // The row is removed directly, so the list view matches the dictionary
                        // without a full reload.
                        listView1.Items.Remove(listView1.SelectedItems[0]);

                        // Written to file at once, so the removal persists.
                        saveSettings();
                    }
                }
            }
            else
            {
                MessageBox.Show("Please select one of the above servers to be removed from the list.");
            }
        }

        /// <summary>
        /// Connects to the single selected server. Its SQL type is saved first so that later
        /// launches of LocalRalvavanAccounts get the right type. The settings are saved even when
        /// nothing is selected.
        /// </summary>
        private void button_connect_Click(object sender, System.EventArgs e)
        {
            // Only a single selection connects. Otherwise the user is prompted.
            if (listView1.SelectedItems.Count == 1)
            {
                // The selected URL is lowercased for the lookups. The box shows the original text
                // again once connected.
                textBox_selectedURL.Text = listView1.SelectedItems[0].Tag.ToString().ToLower();
                // A Tag URL that is not in the settings is skipped silently, and only the save at
                // the end runs.
                if (UserSetting.UserSetting.servers.ContainsKey(textBox_selectedURL.Text.ToLower()) == true)
                {
                    if (UserSetting.UserSetting.servers_Type.ContainsKey(textBox_selectedURL.Text.ToLower()))
                    {
                        // Servers without a recorded type keep the previous SQL type.
                        UserSetting.UserSetting.CurrentServerSQLType = UserSetting.UserSetting.servers_Type[textBox_selectedURL.Text.ToLower()];
                        UserSetting.UserSetting.saveSettingToFile();
                    }
                    // SetServer reads the selection again. It returns early, showing a message, if
                    // the URL is invalid.
                    SetServer(sender, e);
                    // The label keeps the nickname for display and the lowercased URL in Tag.
                    // saveSettings stores both.
                    label_currentServer.Text = listView1.SelectedItems[0].Text;
                    label_currentServer.Tag = textBox_selectedURL.Text.ToLower();
                    // The reminder window gets the lowercased URL here.
                    form_browser.updateServerName(textBox_selectedURL.Text);
                    // Puts the Tag URL back in its original casing for display.
                    textBox_selectedURL.Text = listView1.SelectedItems[0].Tag.ToString();
                    form_browser.Show();
                    form_browser.Activate();
                    // As in the selection handler, separate notebook processes are ended when the
                    // server changes.
                    Process[] ps = Process.GetProcessesByName("BelreTra");
                    if (ps.Length > 0)
                    {
                        MessageBox.Show("RALVAVAN is switching to a different server. \nRALVAVAN Notebook will be closed. You can relaunch it again from \nRALVAVAN at the Taskbar (System Tray).");
                    }
                    // The loop stops at the first kill that fails.
                    foreach (Process p in ps)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("Please select ONE of the servers to connect.");
            }
            // Runs in every case, so the current server and the pop-up setting are written even
            // after a prompt.
            saveSettings();
        }

        private void panel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// Renames a server when its row label is edited in place.
        /// </summary>
        private void listView1_AfterLabelEdit(Object sender, System.Windows.Forms.LabelEditEventArgs e)
        {
            // Label is null when the edit ended without a change.
            if (e.Label == null)
            {
                return;
            }

            // The edited row is taken from the selection, not from the event's item index.
            if (listView1.SelectedItems.Count == 1)
            {
                // Only servers that exist in the settings are renamed. For others the new label
                // stays on screen only.
                if (UserSetting.UserSetting.servers.ContainsKey(listView1.SelectedItems[0].Tag.ToString().ToLower()))
                {
                    String nickname = e.Label;
                    // A blank nickname is refused and the old one is kept.
                    if (nickname == "")
                    {
                        // Cancelling restores the old text in the list view.
                        e.CancelEdit = true;
                        return;
                    }
                    // The nickname is stored under the lowercased URL key and saved at once.
                    UserSetting.UserSetting.servers[listView1.SelectedItems[0].Tag.ToString().ToLower()] = nickname;
                    saveSettings();
                }
            }
        }

        /// <summary>
        /// Copies the label's nickname and URL, along with the pop-up choice, into the settings and
        /// writes the file.
        /// </summary>
        public void saveSettings()
        {
            // "[not selected]" is the marker for no current server. It is saved together with an
            // empty URL.
            if (label_currentServer != null && label_currentServer.Text != "[not selected]" && label_currentServer.Tag.ToString() != null && label_currentServer.Tag.ToString() != "")
            {
                // The nickname is saved as shown and the URL in lower case, to match the
                // dictionary keys.
                UserSetting.UserSetting.CurrentServerName = label_currentServer.Text;
                UserSetting.UserSetting.CurrentServerURL = label_currentServer.Tag.ToString().ToLower();
            }
            else
            {
                // Without a valid selection, the marker name and an empty URL are saved.
                UserSetting.UserSetting.CurrentServerName = "[not selected]";
                UserSetting.UserSetting.CurrentServerURL = "";
            }
            // The same inverse mapping as the checkbox handler.
            UserSetting.UserSetting.autoPopupServerList = checkBox_popup.Checked == true ? "false":"true";
            UserSetting.UserSetting.saveSettingToFile();
        }

        /// <summary>
        /// Merges the locally registered servers into the saved list, keyed by lowercased URL. Each
        /// one is named "RALVAVAN Server (Local):" followed by its type.
        /// </summary>
        private void updateServerList(System.Collections.IDictionaryEnumerator isrv)
        {
            // Reads the file first so the merge works on the saved list and not on values held in
            // memory.
            UserSetting.UserSetting.loadSettingFromFile();
            try
            {
                System.Collections.Generic.List<string> removelist = new System.Collections.Generic.List<string>();

                // A null enumerator only shows a message. Nothing is merged or saved.
                if (isrv == null)
                {
                    MessageBox.Show("No local RALVAVAN server found on this local computer. Need to select a remote RALVAVAN server.");
                    return;
                }
                // Each registered server is merged in turn. The file is written once after the
                // loop.
                while (isrv.MoveNext())
                {
                    // Each value must be a serverInfo. Any other type throws, and the catch below
                    // handles it.
                    UltiDevWebServerProConfig.serverInfo sv = (UltiDevWebServerProConfig.serverInfo)isrv.Value;
                    // The name comes from the enum member. For example, type mssql2008 gives
                    // "RALVAVAN Server (Local):mssql2008".
                    String name = "RALVAVAN Server (Local):" + sv.type.ToString();
                    // Before a local server is re-added, older localhost entries with the same
                    // generated name are removed. This way a server registered at a new address
                    // does not leave its old entry behind.
                    if (UserSetting.UserSetting.servers.ContainsValue(name))
                    {  // some remnent has to be cleared first.
                        System.Collections.IDictionaryEnumerator ie = UserSetting.UserSetting.servers.GetEnumerator();

                        while (ie.MoveNext())
                        {
                            if (ie.Value.ToString().ToLower() == name.ToLower() && ie.Key.ToString().ToLower().IndexOf("http://localhost") > -1)
                            {
                                // Removal waits until after the loop, because changing the
                                // dictionary while enumerating it would break the enumerator.
                                removelist.Add(ie.Key.ToString());
                            }
                        }
                        foreach (String toremove in removelist.ToArray())
                        {
                            // The key is removed from both dictionaries, so no SQL type stays
                            // behind for a removed server.
                            UserSetting.UserSetting.servers.Remove(toremove);
                            if (UserSetting.UserSetting.servers_Type.ContainsKey(toremove))
                            {
                                UserSetting.UserSetting.servers_Type.Remove(toremove);
                            }
                        }
                    }
                    // Removing first means the re-add below replaces any user nickname with the
                    // generated name.
                    if (UserSetting.UserSetting.servers.ContainsKey(sv.url.ToLower()))
                    {
                        UserSetting.UserSetting.servers.Remove(sv.url.ToLower());
                    }
                    // A server whose type is off is removed from the list but still gets an SQL
                    // type entry.
                    if (sv.type != UltiDevWebServerProConfig.RalvavanServerTypes.off)
                    {
                        // Stored under the lowercased URL, the same as the keys added by hand.
                        UserSetting.UserSetting.servers.Add(sv.url.ToLower(), name);
                    }

                    // Only mssql2008 maps to MSSQL. Every other type, including off, maps to
                    // MYSQL.
                    sqlTypes sqlt = sv.type == UltiDevWebServerProConfig.RalvavanServerTypes.mssql2008 ? sqlTypes.MSSQL : sqlTypes.MYSQL;
                    // The old type is replaced rather than added twice, which would throw on a
                    // duplicate key.
                    if (UserSetting.UserSetting.servers_Type.ContainsKey(sv.url.ToLower()))
                    {
                        UserSetting.UserSetting.servers_Type.Remove(sv.url.ToLower());
                    }
                    UserSetting.UserSetting.servers_Type.Add(sv.url.ToLower(), sqlt);

                    
                }
                // One write covers every server merged above.
                UserSetting.UserSetting.saveSettingToFile();

            }
            catch (Exception ex)
            {
                // isFine is cleared, and the constructor has already used it by the time this
                // runs.
                isFine = false;
                MessageBox.Show("Critical error while updating RALVAVAN lorreLix server list ", "[Add your message here] Error Message:" + ex.Message);
            }
        }
        /// <summary>
        /// Loads the settings file and copies the saved current server into the label and the two
        /// fields.
        /// </summary>
        public void loadSettings()
        {
            try
            {
                // A failed load is reported and the code continues with whatever the settings
                // already hold.
                UserSetting.UserSetting.loadSettingFromFile();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " Error#0904091307");
            }

            // load settings.
            if (UserSetting.UserSetting.servers.Count > 0)
            {
                // The current server is applied only when at least one server is saved. Otherwise
                // the label keeps its text.
                try
                {
                    label_currentServer.Text = UserSetting.UserSetting.CurrentServerName;
                    label_currentServer.Tag = UserSetting.UserSetting.CurrentServerURL;
                    currentServerName = UserSetting.UserSetting.CurrentServerName;
                    currentServerURL = UserSetting.UserSetting.CurrentServerURL;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + " Error#0904091307");
                }
            }
        }


        /// <summary>
        /// Checks only that the two HKLM keys exist, not what they contain.
        /// </summary>
        public bool isIISPresent()
        {
            // Returns true only when both the IIS and ASP.NET keys exist under HKLM.
            Microsoft.Win32.RegistryKey iisrk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp");
            Microsoft.Win32.RegistryKey netrk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ASP.NET");
            if (iisrk != null && netrk != null)
            {
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Double-clicking a single row connects again, through the same handler as the Connect
        /// button.
        /// </summary>
        private void listView1_DoubleClick(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 1)
            {
                button_connect_Click(sender, e);
            }
        }

        /// <summary>
        /// A tray double-click does the same as the Reminders menu item.
        /// </summary>
        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            toolStripMenuItem1_browser_Click(sender, e);
        }

        /// <summary>
        /// Opens the notebook for the saved current server. A missing or unknown server shows the
        /// list instead.
        /// </summary>
        private void toolStripMenuItem1_notebook_Click(object sender, EventArgs e)
        {
            if (label_currentServer.Tag != null)
            {
                if (UserSetting.UserSetting.servers.ContainsKey(label_currentServer.Tag.ToString().ToLower()))
                {
                    // Reconnects to the saved current server each time, so the notebook opens on
                    // that server.
                    currentServerURL = label_currentServer.Tag.ToString();
                    // Reconnecting also brings up the reminder window, because SetServer shows it.
                    SetServer(currentServerURL);
                    form_note.Refresh();
                    form_note.Show();
                    form_note.Activate();
                }
                else
                {
                    MessageBox.Show("Please select a server from the list.");
                    this.Show();
                    this.Activate();
                }
            }
            else
            {
                MessageBox.Show("Please select a server from the list.");
                this.Show();
                this.Activate();
            }
        }

        /// <summary>
        /// Starts the file sync helper with its window shown, without the delayed showUI request.
        /// </summary>
        private void fileHistoryAndSynchronizationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            launchRALVAVANFileSync( true);
        }

        /// <summary>
        /// Resolves the helper's path with the x86 fallback. An empty result fails the File.Exists
        /// test, so nothing starts.
        /// </summary>
        private void launchRALVAVANFileSync(bool show)
        {
            String program_loc = toolFolder() + @"Pro Users Tool\Ralvavan File Sync.exe";
            program_loc = get_program_location(program_loc);
            // Nothing happens if the helper is not installed. With show false, the helper is also
            // asked, 3 seconds later, to call showUI(false).
            if (!File.Exists(program_loc)) { return; }
            if (show)
            {
                try
                {
                    Process p = Process.Start(program_loc);
                    p.Dispose();
                }
                catch { }
            }
            else
            {
                try
                {
                    Process p = Process.Start(program_loc);
                    p.Dispose();
                    // The delayed showUI(false) request is scheduled only after the start call has
                    // returned.
                    RalvavanFileSync_notShown();
                }
                catch { }
            }
        }
        /// <summary>
        /// Starts the helper again with the argument "quit". There is no existence check, and any
        /// start error is ignored.
        /// </summary>
        private void quitRALVAVANFileSync()
        {
            String program_loc = toolFolder() + @"Pro Users Tool\Ralvavan File Sync.exe";
            program_loc = get_program_location(program_loc);
            try
            {
                Process p = Process.Start(program_loc, "quit");
                p.Dispose();
            }
            catch { }
        }

        private void selectServerToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Opens the reminder window for the saved current server. A missing or unknown server
        /// shows the list instead.
        /// </summary>
        private void toolStripMenuItem1_browser_Click(object sender, EventArgs e)
        {
            if (label_currentServer.Tag != null)
            {
                if (UserSetting.UserSetting.servers.ContainsKey(label_currentServer.Tag.ToString().ToLower()))
                {
                    // The label's Tag is used as stored. SetServer then overwrites
                    // currentServerURL with the "admin/" form.
                    currentServerURL = label_currentServer.Tag.ToString();
                    SetServer(currentServerURL);
                    form_browser.Refresh();
                    form_browser.Show();
                    form_browser.Activate();
                }
                else
                {
                    MessageBox.Show("Please select a server from the list.");
                    this.Show();
                    this.Activate();
                }
            }
            else
            {
                MessageBox.Show("Please select a server from the list.");
                this.Show();
                this.Activate();
            }
        }

        private void quitToolStripMenuItem_Click(object sender, EventArgs e)
        {
           // Only a Yes answer goes on to quit.
           DialogResult r =  MessageBox.Show("Please confirm to quit RALVAVAN?", "Exit RALVAVAN", MessageBoxButtons.YesNo);
            if (r == System.Windows.Forms.DialogResult.No)
            {
                return;
            }
            // Disposing the tray icon removes it at once instead of leaving it until the mouse
            // passes over it.
            notifyIcon1.Dispose();
            // Helper processes are ended before Application.Exit raises FormClosing with
            // ApplicationExitCall.
            kill_RalvavanProcesses();
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Shows the licence form with its timer running when the licence is not valid. Otherwise
        /// it hides the form and shows the holder in the menu.
        /// </summary>
        private void activateLicenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // check to see if valid license.
            if (!licenseform.isValidLicense())
            {
                licenseform.Visible = true;
                licenseform.timer.Enabled = true;
                licenseform.Activate();
                licenseform.WindowState = FormWindowState.Normal;
            }
            else
            {
                licenseform.Visible = false;
                licenseform.timer.Enabled = false;
                activateLicenseToolStripMenuItem.Text = "License to:" + licenseform.grantedTo();
            }
        }

        /// <summary>
        /// This is the "Select an RALVAVAN Server" tray item.
        /// </summary>
        private void loginToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Re-runs Form_Main_Load to refresh the list and licence state. It then forces the
            // window fully visible and into the taskbar.
            Form_Main_Load(this, e);
            this.Visible = true;
            this.ShowInTaskbar = true;
            this.Opacity = 100;
            this.Activate();
        }

        /// <summary>
        /// Starts the user management tool under the Program Files tools folder if it exists, using
        /// the x86 fallback path.
        /// </summary>
        private void manageLocalAccountsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            String progr_loc = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            String filetosearch = progr_loc + @"\Ralvavan\One Album Server\Tools\Manage Users\FenneTro.exe";
            filetosearch = get_program_location(filetosearch);
            if (File.Exists(filetosearch))
            {
                try
                {
                    Process p = Process.Start(filetosearch);
                    p.Dispose();
                }
                catch { }
            }
        }

        /// <summary>
        /// Shows the reminder window's toolbox panel without showing the reminder window itself.
        /// </summary>
        private void toolBoxToolStripMenuItem_Click(object sender, EventArgs e)
        {
            form_browser.toolboxPanel.Visible = true;
            form_browser.toolboxPanel.Show();
            form_browser.toolboxPanel.Activate();
        }

        /// <summary>
        /// Opens the help page through the shell, which uses the default browser. Errors are
        /// ignored.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process p = Process.Start("http://www.vendor.example/site_en/utilities.htm#server");
                if (p != null) { p.Dispose(); }
            }
            catch { ;}
        }

        /// <summary>
        /// Opens the update page through the shell in the same way.
        /// </summary>
        private void checkUpdateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Process p = Process.Start("http://twitter.com/example_updates/");
                if (p != null) { p.Dispose(); }
            }
            catch { ;}
        }

        /// <summary>
        /// This is wired to the licence menu item. It starts CherryTomato_Server.exe by name and
        /// minimises the licence form.
        /// </summary>
        private void activateLicenseToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            Process p = System.Diagnostics.Process.Start("CherryTomato_Server.exe");
            licenseform.WindowState = FormWindowState.Minimized;
            licenseform.Refresh();
            p.Dispose();
        }

        private void versionToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }
    }
}
