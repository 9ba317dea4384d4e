using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ElvaLio;
using RALVAVAN.Gzip;
using WebThumbnailLib;

namespace RalvavanBrowser
{
    /// <summary>
    /// The reminders browser: shows the current server's pages in a WebBrowser, with the
    /// thumbnails of deposited files and links below. It answers the browser's remoting events
    /// (pop up, inquiry, deposited files, imported reminders, picked account); the page's script
    /// reaches the note events through ObjectForScripting. Closing it only hides it.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Form_browser : Form
    {
        public delegate void AccountSelectClickDelegate();
        public event AccountSelectClickDelegate accountSelectClickEvent;

        public delegate void SelectServerEventDelegate();
        public event SelectServerEventDelegate selectServerEvent;

        public delegate void ChangeAccount();
        public event ChangeAccount changeAccount;

        public delegate void RequestBelreTra(string noteID);
        public event RequestBelreTra requestBelreTra;

        public delegate void NoteAddedEvent(string NoteID);
        public event NoteAddedEvent noteAddedEvent;

        public delegate void NoteDeletedEvent(string NoteID);
        public event NoteDeletedEvent noteDeletedEvent;

        public delegate void NoteLaunch();
        public event NoteLaunch noteLaunch;

        /// <summary>
        /// The trial reminder window.
        /// </summary>
        public Form4 form4 = new Form4();

        /// <summary>
        /// The RALVAVAN Utilities window.
        /// </summary>
        public Form toolboxPanel = new Form();

        private WebBrowser webBrowser1;
        private ToolStrip toolStrip1;
        private ToolStripLabel label_address;
        private FlowLayoutPanel panel_thumbnails;
        private WebThumbnailManager thumbnailManager = new WebThumbnailManager();
        private string serverURL_ = "";

        public Form_browser()
        {
            this.Text = "RALVAVAN Reminders";
            this.ClientSize = new Size(960, 640);
            toolboxPanel.Text = "RALVAVAN Utilities";

            toolStrip1 = new ToolStrip();
            toolStrip1.Items.Add("Account", null, delegate { accountSelectClickEvent(); });
            toolStrip1.Items.Add("Servers", null, delegate { selectServerEvent(); });
            toolStrip1.Items.Add("Notebook", null, delegate { noteLaunch(); });
            toolStrip1.Items.Add("Refresh", null, delegate { RefreshWeb(); });
            label_address = new ToolStripLabel();
            toolStrip1.Items.Add(label_address);

            panel_thumbnails = new FlowLayoutPanel();
            panel_thumbnails.Dock = DockStyle.Bottom;
            panel_thumbnails.Height = 110;
            panel_thumbnails.AutoScroll = true;

            webBrowser1 = new WebBrowser();
            webBrowser1.Dock = DockStyle.Fill;
            webBrowser1.ScriptErrorsSuppressed = true;
            webBrowser1.ObjectForScripting = this;

            this.Controls.Add(webBrowser1);
            this.Controls.Add(panel_thumbnails);
            this.Controls.Add(toolStrip1);
            this.FormClosing += new FormClosingEventHandler(Form_browser_FormClosing);

            thumbnailManager.RequestEnded += new WebThumbnailManager.WebThumbnailHandler(thumbnailManager_RequestEnded);

            // Remoting calls arrive on other threads and are queued to the window's thread
            // without waiting for it, so the window needs its handle from the start.
            CreateHandle();
            lorreLixRemotable.browserPopUp += new lorreLixRemotable.BrowserPopUpDelegate(browserPopUp);
            lorreLixRemotable.inquiryEvent += new lorreLixRemotable.BrowserInquiryDelegate(browserInquiry);
            lorreLixRemotable.depositFilesEvent += new lorreLixRemotable.DepositFilesDelegate(depositFiles);
            lorreLixRemotable.importReminderFromFileEvent += new lorreLixRemotable.importReminderFromFileDelegate(importReminderFromFile);
            lorreLixRemotable.accountSelected += new lorreLixRemotable.AccountsSelectedDelegate(accountSelected);
        }

        void Form_browser_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Visible = false;
            }
        }

        /// <summary>
        /// Loads the server's page; url is the server address ending in "admin/".
        /// </summary>
        public void ConnectToServer(string url)
        {
            serverURL_ = url;
            Navigate(url);
        }

        /// <summary>
        /// Shows the nickname the server list gives this server address.
        /// </summary>
        public void updateServerName(string url)
        {
            object name = UserSetting.UserSetting.servers[url.ToLower()];
            this.Text = "RALVAVAN Reminders - " + (name == null ? url : name.ToString());
        }

        public void HideThumbnails()
        {
            panel_thumbnails.Controls.Clear();
            panel_thumbnails.Visible = false;
        }

        public void RefreshWeb()
        {
            if (webBrowser1.Url != null)
            {
                webBrowser1.Refresh();
            }
        }

        /// <summary>
        /// Asks the reminders page for the reminders of a note.
        /// </summary>
        public void noteInquiry(string noteID, string globalID)
        {
            this.Show();
            this.Activate();
            if (webBrowser1.Document != null)
            {
                webBrowser1.Document.InvokeScript("noteInquiry", new object[] { noteID, globalID });
            }
        }

        #region Called by the page's script
        public void openNote(string noteID)
        {
            requestBelreTra(noteID);
        }

        public void noteAdded(string noteID)
        {
            noteAddedEvent(noteID);
        }

        public void noteDeleted(string noteID)
        {
            noteDeletedEvent(noteID);
        }
        #endregion

        #region Remoting events
        private void browserPopUp(bool refresh)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new lorreLixRemotable.BrowserPopUpDelegate(browserPopUp), refresh);
                return;
            }
            this.Show();
            this.Activate();
            if (refresh)
            {
                RefreshWeb();
            }
        }

        /// <summary>
        /// Shows the page of the inquiry at url.
        /// </summary>
        private void browserInquiry(string url)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new lorreLixRemotable.BrowserInquiryDelegate(browserInquiry), url);
                return;
            }
            Navigate(url);
            this.Show();
            this.Activate();
        }

        /// <summary>
        /// Each deposited file or link gets its thumbnail below the page.
        /// </summary>
        private void depositFiles(string[] urls)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new lorreLixRemotable.DepositFilesDelegate(depositFiles), new object[] { urls });
                return;
            }
            panel_thumbnails.Visible = true;
            foreach (string url in urls)
            {
                thumbnailManager.Add(url);
            }
            this.Show();
        }

        /// <summary>
        /// A reminders file is unpacked into a folder of its name beside it, and its files are
        /// deposited.
        /// </summary>
        private void importReminderFromFile(string path)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new lorreLixRemotable.importReminderFromFileDelegate(importReminderFromFile), path);
                return;
            }
            string folder = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
            string error = new gZip().unzip(path, folder);
            if (error != null)
            {
                MessageBox.Show("Failed to import the reminders from " + path + ": " + error);
                return;
            }
            depositFiles(Directory.GetFiles(folder));
        }

        /// <summary>
        /// The account picked in the account list (" " for a logout) becomes the browser's
        /// account, and the page is reloaded for it.
        /// </summary>
        private void accountSelected(string account)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new lorreLixRemotable.AccountsSelectedDelegate(accountSelected), account);
                return;
            }
            label_address.Text = account.Trim() == "" ? "[logged out]" : account.Trim();
            changeAccount();
            RefreshWeb();
        }
        #endregion

        private void Navigate(string url)
        {
            label_address.Text = url;
            if (url.StartsWith("http"))
            {
                webBrowser1.Navigate(new Uri(url));
            }
        }

        void thumbnailManager_RequestEnded(object sender, WebThumbnailEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new WebThumbnailManager.WebThumbnailHandler(thumbnailManager_RequestEnded), sender, e);
                return;
            }
            // Word and Excel previews are HTML pages, not pictures.
            if (string.IsNullOrEmpty(e.Thumbnail) || !File.Exists(e.Thumbnail) || e.Thumbnail.EndsWith(".htm"))
            {
                return;
            }
            PictureBox thumbnail = new PictureBox();
            thumbnail.Size = new Size(100, 100);
            thumbnail.SizeMode = PictureBoxSizeMode.Zoom;
            thumbnail.Tag = e.Url;
            using (FileStream file = new FileStream(e.Thumbnail, FileMode.Open, FileAccess.Read))
            using (Image image = Image.FromStream(file))
            {
                thumbnail.Image = new Bitmap(image);
            }
            panel_thumbnails.Controls.Add(thumbnail);
        }
    }

    /// <summary>
    /// The trial reminder window; stopNagging hides it for good once a licence is granted.
    /// </summary>
    public class Form4 : Form
    {
        public Form4()
        {
            this.Text = "RALVAVAN lorreLix-Core Trial";
        }

        public void stopNagging()
        {
            this.Hide();
        }
    }
}
