/*
 * Drives the lorreLix program in two ways. The licence test runs it as a separate mono process.
 * The other tests run it in the same process through the LorreLix helper, which gives out its
 * forms and controls by name, calls handlers by name and routes remote calls. The remote test
 * checks each lorreLixRemotable client call against its visible effect on the browser or notebook
 * form. The server tests change the static UserSetting servers and servers_Type dictionaries, save
 * them, reload the main form's list and reread the file to see what persisted. Keys are addresses
 * in lower case with a trailing slash.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using ElvaLio;
using RALVAVAN.Gzip;
using RALVAVAN.lorreLix;
using RalvavanBrowser;
using Ralvavan.Config;
using Ralvavan.SQL;
using RegisterUltiDevWebServicePro;
using WebThumbnailLib;
using Xunit;
using Settings = UserSetting.UserSetting;

public class LorreLixTests
{
    [Fact]
    public void TheProgramStopsAtTheLicenceCheck()
    {
        System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ralvavan lorreLix.exe") + "\"");
        start.UseShellExecute = false;
        start.RedirectStandardError = true;
        // A fresh, empty HOME folder gives the process no earlier files to read.
        start.EnvironmentVariables["HOME"] = TestPaths.NewFolder();
        System.Diagnostics.Process lorreLix = System.Diagnostics.Process.Start(start);
        // Standard error is read to the end before WaitForExit, so a full pipe cannot block the
        // child while the test waits.
        string refusal = lorreLix.StandardError.ReadToEnd();
        lorreLix.WaitForExit();

        // The program must exit with code 1 and write the refusal line to standard error.
        Assert.Equal(1, lorreLix.ExitCode);
        Assert.Contains("RALVAVAN Exchange: no valid licence and the evaluation is over. The program ends.", refusal);
    }

    [Fact]
    public void RemoteCallsReachTheBrowserAndTheNotebook()
    {
        Form_browser browser = LorreLix.Get<Form_browser>("form_browser");
        BelreTra.Form1 notebook = LorreLix.Get<BelreTra.Form1>("form_note");
        // RefreshFlg is cleared first so that the account pick below can be seen to set it.
        BelreTra.Form1.RefreshFlg = false;
        string url = "http://localhost/" + Guid.NewGuid().ToString("N");
        // A JPEG is written at the path WebThumbnailManager gives for url before the deposit call
        // is made.
        using (Bitmap picture = new Bitmap(8, 8))
        using (FileStream file = new FileStream(WebThumbnailManager.GetOutputFilePath(url), FileMode.Create))
        {
            picture.Save(file, ImageFormat.Jpeg);
        }
        string archive = Reminders("call.txt");
        bool deposited = false;

        LorreLix.Remote(() => lorreLixRemotable.Client_browserShow().browserShow(true));
        Assert.True(browser.Visible);
        LorreLix.Remote(() => lorreLixRemotable.Client_browserInquiry().browserInquiry("http://localhost:2499/admin/inquiry.aspx"));
        Assert.Contains(Controls(browser), c => c.Text == "http://localhost:2499/admin/inquiry.aspx");
        LorreLix.Remote(() => deposited = lorreLixRemotable.Client_browserDepositFiles().browserDepositFiles(new[] { url }));
        Assert.True(deposited);
        LorreLix.Remote(() => lorreLixRemotable.Client_ImportReminderFromFile().ImportReminderFromFile(archive));
        // The import unpacks into a folder named like the archive without its extension.
        Assert.Equal("call", File.ReadAllText(Path.Combine(Path.ChangeExtension(archive, null), "call.txt")));
        LorreLix.Remote(() => lorreLixRemotable.Client_userPickAccount().userPickAccount("ann@example.com"));
        Assert.True(BelreTra.Form1.RefreshFlg);
        Assert.Contains(Controls(browser), c => c.Text == "ann@example.com");
        LorreLix.Remote(() => lorreLixRemotable.Client_loadNotePage().loadNotePage("http://localhost:2499/notes.aspx?noteid=7"));
        Assert.True(notebook.Visible);

        // Wait up to 100 passes of 50 ms, about 5 seconds, for a PictureBox to appear. Its Tag
        // must then be the deposited url.
        for (int i = 0; i < 100 && !Controls(browser).Exists(c => c is PictureBox); i++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(50);
        }
        Assert.Contains(Controls(browser), c => c is PictureBox && (string)c.Tag == url);
    }

    [Fact]
    public void AServerIsAddedOnlyWithAnAddressAndAName()
    {
        Form_Main main = LorreLix.Main;
        TextBox address = LorreLix.Get<TextBox>("textBox_serverURL"), name = LorreLix.Get<TextBox>("textBox_serverName");

        address.Text = "ftp://server/";
        // An ftp address fails the URL check. The first closed message box must carry the reason.
        Assert.Contains("The server address is not a valid URL.", Dialogs.CloseAll(() => LorreLix.Call("button_newServerOk_Click", main, EventArgs.Empty))[0]);
        address.Text = "http://office:2499";
        name.Text = "";
        Assert.Contains("Please enter server name.", Dialogs.CloseAll(() => LorreLix.Call("button_newServerOk_Click", main, EventArgs.Empty))[0]);
        name.Text = "Office";
        // A valid address and a name add the server.
        LorreLix.Call("button_newServerOk_Click", main, EventArgs.Empty);
        // The same address in capitals renames that server.
        address.Text = "http://OFFICE:2499/";
        name.Text = "Office 2";
        LorreLix.Call("button_newServerOk_Click", main, EventArgs.Empty);

        // The capitalised address maps to the same lower-case key with a trailing slash. Only one
        // list row carries the new name, and rereading the file shows the rename was saved.
        Assert.Equal("Office 2", Settings.servers["http://office:2499/"]);
        ListView list = LorreLix.Get<ListView>("listView1");
        Assert.Single(ItemsNamed(list, "Office 2"));
        Settings.loadSettingFromFile();
        Assert.Equal("Office 2", Settings.servers["http://office:2499/"]);
    }

    [Fact]
    public void ConnectingToAServerPointsTheBrowserAtIt()
    {
        Form_Main main = LorreLix.Main;
        Settings.servers["http://localhost:2499/"] = "Local";
        Settings.servers_Type["http://localhost:2499/"] = sqlTypes.sql2005;
        Settings.saveSettingToFile();
        LorreLix.Call("Form_Main_Load", main, EventArgs.Empty);
        ListView list = LorreLix.Get<ListView>("listView1");
        // The list keeps a selection once it has its window.
        list.Handle.ToString();
        ItemsNamed(list, "Local")[0].Selected = true;

        // Connecting shows no message box. It points Registry2.serverLocation at the server's
        // admin path, titles the browser with the server's name, and records the engine type and
        // the current server URL.
        Assert.Empty(Dialogs.CloseAll(() => LorreLix.Call("button_connect_Click", main, EventArgs.Empty)));

        Assert.Equal("http://localhost:2499/admin/", Registry2.serverLocation);
        Assert.Equal("RALVAVAN Reminders - Local", LorreLix.Get<Form_browser>("form_browser").Text);
        Assert.Equal(sqlTypes.sql2005, Settings.CurrentServerSQLType);
        Settings.loadSettingFromFile();
        Assert.Equal("http://localhost:2499/", Settings.CurrentServerURL);
    }

    [Fact]
    public void ChoosingNoServerLeavesTheBrowserHidden()
    {
        Form_Main main = LorreLix.Main;
        Settings.servers["http://localhost:2499/"] = "Local";
        Settings.saveSettingToFile();
        LorreLix.Call("Form_Main_Load", main, EventArgs.Empty);
        ListView list = LorreLix.Get<ListView>("listView1");
        // Handle is forced, as in the connect test, so that the selection holds.
        list.Handle.ToString();
        ListViewItem local = ItemsNamed(list, "Local")[0];
        local.Selected = true;
        Form_browser browser = LorreLix.Get<Form_browser>("form_browser");
        browser.Hide();

        // Clearing the selection shows no message box and leaves the hidden browser hidden.
        Assert.Empty(Dialogs.CloseAll(() => local.Selected = false));

        Assert.False(browser.Visible);
    }

    [Fact]
    public void EachRemoteRequestIsHandledOnceAfterTheListIsReloaded()
    {
        Form_Main main = LorreLix.Main;
        // As adding a server and the tray's select-server item do.
        LorreLix.Call("Form_Main_Load", main, EventArgs.Empty);

        // The notebook reports an address it cannot open once for each time it is asked.
        List<string> shown = Dialogs.CloseAll(() => LorreLix.Remote(() => lorreLixRemotable.Client_loadNotePage().loadNotePage("http://")));

        // Exactly one message box: reloading the list must not make one remote request be handled
        // twice.
        Assert.Single(shown);
    }

    [Fact]
    public void LocalServersAreMergedIntoTheList()
    {
        // The local map is keyed by server type, so each of the two entries needs a different
        // type.
        Dictionary<UltiDevWebServerProConfig.RalvavanServerTypes, UltiDevWebServerProConfig.serverInfo> local = new Dictionary<UltiDevWebServerProConfig.RalvavanServerTypes, UltiDevWebServerProConfig.serverInfo>();
        UltiDevWebServerProConfig.serverInfo server = new UltiDevWebServerProConfig.serverInfo();
        server.url = "http://LOCALHOST:2500/";
        server.type = UltiDevWebServerProConfig.RalvavanServerTypes.mssql2008;
        local.Add(server.type, server);
        server.url = "http://localhost:10123/enumDb/";
        server.type = UltiDevWebServerProConfig.RalvavanServerTypes.off;
        local.Add(server.type, server);
        Form_Main main = LorreLix.Main;
        Settings.servers["http://localhost:2400/"] = "RALVAVAN Server (Local):mssql2008";
        Settings.saveSettingToFile();

        // updateServerList takes the dictionary's enumerator rather than the dictionary.
        LorreLix.Call("updateServerList", local.GetEnumerator());

        // The old local entry on port 2400 is dropped. The mssql2008 server is added under its
        // lower-case address with type MSSQL. The "off" server gets only a MYSQL type and no name
        // entry.
        Assert.False(Settings.servers.ContainsKey("http://localhost:2400/"));
        Assert.Equal("RALVAVAN Server (Local):mssql2008", Settings.servers["http://localhost:2500/"]);
        Assert.Equal(sqlTypes.MSSQL, Settings.servers_Type["http://localhost:2500/"]);
        Assert.False(Settings.servers.ContainsKey("http://localhost:10123/enumdb/"));
        Assert.Equal(sqlTypes.MYSQL, Settings.servers_Type["http://localhost:10123/enumdb/"]);
    }

    /// <summary>
    /// Builds a one-file archive whose file holds its own base name, so call.txt contains "call".
    /// The source file is then deleted so that only the archive holds the text.
    /// </summary>
    static string Reminders(string name)
    {
        string dir = TestPaths.NewFolder();
        File.WriteAllText(Path.Combine(dir, name), Path.GetFileNameWithoutExtension(name));
        gZip zipper = new gZip();
        zipper.addFile(Path.Combine(dir, name));
        string archive = Path.Combine(dir, "reminders.rem");
        zipper.zip(archive);
        File.Delete(Path.Combine(dir, name));
        return archive;
    }

    /// <summary>
    /// Lists every control under parent, depth first. ToolStrip items are not controls, so each
    /// item's text is wrapped in a new Label to let text searches find it.
    /// </summary>
    static List<Control> Controls(Control parent)
    {
        List<Control> all = new List<Control>();
        foreach (Control c in parent.Controls)
        {
            all.Add(c);
            all.AddRange(Controls(c));
            if (c is ToolStrip)
            {
                foreach (ToolStripItem item in ((ToolStrip)c).Items)
                {
                    Label text = new Label();
                    text.Text = item.Text;
                    all.Add(text);
                }
            }
        }
        return all;
    }

    static List<ListViewItem> ItemsNamed(ListView list, string name)
    {
        List<ListViewItem> items = new List<ListViewItem>();
        foreach (ListViewItem item in list.Items)
        {
            // The match is exact, so case and spaces count.
            if (item.Text == name)
            {
                items.Add(item);
            }
        }
        return items;
    }
}
