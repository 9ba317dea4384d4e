/*
 * Tests the RalvaVan content objects, their listing tables and the Pocket paste buffer against a
 * SQL Server user database. Constructors of WebPage, File, Folder, Email and Note reuse the IDs of
 * an existing row with the same address, path or entry ID, and insert a new row otherwise. A
 * constructor given only a local ID loads that row instead. Each object has a LocalID in its own
 * table and a GlobalID row that records its Type. xUnit builds a new instance per test, so
 * KB.Setup runs before every test in both classes.
 */
using System;
using System.Data;
using System.IO;
using RalvaVan;
using Xunit;

/// <summary>
/// 010's content objects and their tables on a user database of the SQL Server stand-in.
/// </summary>
public class RalvaVanContentTests
{
    public RalvaVanContentTests()
    {
        KB.Setup();
    }

    [Fact]
    public void AWebPageIsAddedOnceByItsAddressFoundAgainAndRenamed()
    {
        string url = KB.Unique("http://example.com/");
        WebPage page = new WebPage(url, "Example");
        WebPage again = new WebPage(url, "Other title");

        // The first construction inserts the page. The second, with the same URL, finds it and
        // keeps the first title, so only one row exists.
        Assert.NotEqual("", page.GlobalID);
        Assert.Equal(page.GlobalID, again.GlobalID);
        Assert.Equal(page.LocalID, again.LocalID);
        Assert.Equal("Example", again.Description);
        Assert.Equal(1, KB.Scalar("SELECT COUNT(*) FROM WebPage WHERE URL='" + url + "'"));

        page.Rename("Renamed");
        WebPage loaded = new WebPage(page.LocalID);
        Assert.Equal(url, loaded.Location);
        Assert.Equal("Renamed", loaded.Description);
        Assert.Equal(page.GlobalID, loaded.GlobalID);
        // The GlobalID row holds WebPage.Type, and the page's LastAccess column is not NULL.
        Assert.Equal(WebPage.Type, KB.Scalar("SELECT [Type] FROM GlobalID WHERE GlobalID=" + page.GlobalID).ToString());
        Assert.NotEqual(DBNull.Value, KB.Scalar("SELECT LastAccess FROM WebPage WHERE URL='" + url + "'"));

        // A local ID with no row gives an empty GlobalID and Location rather than an exception.
        WebPage missing = new WebPage("999999999");
        Assert.Equal("", missing.GlobalID);
        Assert.Equal("", missing.Location);
    }

    [Fact]
    public void FilesAndFoldersAreAddedByPathAndOpenedThroughTheLauncher()
    {
        string dir = TestPaths.NewFolder();
        string path = Path.Combine(dir, "report.txt");
        System.IO.File.WriteAllText(path, "text");
        RalvaVan.File file = new RalvaVan.File(new FileInfo(path));
        Folder folder = new Folder(new DirectoryInfo(dir));

        // A second File or Folder for the same path, whatever its description, resolves to the
        // same GlobalID.
        Assert.Equal(file.GlobalID, new RalvaVan.File(path, "again").GlobalID);
        Assert.Equal("report.txt", new RalvaVan.File(file.LocalID).Description);
        Assert.Equal(folder.GlobalID, new Folder(dir, "again").GlobalID);
        Assert.Equal(dir, new Folder(folder.LocalID).Location);

        // Explorer.exe here is a script on PATH that writes down its arguments.
        string bin = TestPaths.NewFolder();
        string explorer = Path.Combine(bin, "Explorer.exe");
        // The script appends its arguments as one line to Explorer.exe.txt next to itself, so each
        // launch leaves one line to check.
        System.IO.File.WriteAllText(explorer, "#!/bin/sh\necho \"$@\" >> \"$0.txt\"\n");
        System.Diagnostics.Process.Start("chmod", "+x " + explorer).WaitForExit();
        string oldPath = Environment.GetEnvironmentVariable("PATH");
        // bin goes first on PATH, using the Unix ':' separator, so this Explorer.exe is the one
        // started. The old PATH is restored in finally.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + oldPath);
        try
        {
            file.OpenContainingFolder();
            folder.OpenContainingFolder();
            // The launches may finish after the calls return, so wait up to 50 × 100 ms for two
            // lines to appear.
            for (int i = 0; i < 50 && (!System.IO.File.Exists(explorer + ".txt") || System.IO.File.ReadAllLines(explorer + ".txt").Length < 2); i++)
                System.Threading.Thread.Sleep(100);
            string[] calls = System.IO.File.ReadAllLines(explorer + ".txt");
            // Sorted because the two launches may finish in either order. Each launch passes
            // /SELECT,/N, followed by the full path.
            Array.Sort(calls);
            Assert.Equal(new[] { "/SELECT,/N," + dir, "/SELECT,/N," + path }, calls);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", oldPath);
        }
        // the browser that opens files is not installed here
        Assert.Throws<System.ComponentModel.Win32Exception>(() => file.open());
    }

    [Fact]
    public void EmailsAndTheNotebooksNotesAreFiledByTheirEntryID()
    {
        string entry = KB.Unique("entry");
        Email email = new Email(entry, "Minutes");
        // The note row is inserted straight into the Note table, and the Note object is then built
        // around its identity value.
        string noteID = KB.Scalar("INSERT INTO Note(Description, Who, NoteDate) VALUES ('Call back', 'Ann', '2024-05-01') SELECT SCOPE_IDENTITY()").ToString();
        Note note = new Note(noteID, "Call back");

        Assert.Equal(email.GlobalID, new Email(entry, "again").GlobalID);
        Assert.Equal("Minutes", new Email(email.LocalID).Description);
        // An email's Location is its entry ID.
        Assert.Equal(entry, email.Location);
        Assert.Equal(Email.Type, KB.Scalar("SELECT [Type] FROM GlobalID WHERE GlobalID=" + email.GlobalID).ToString());
        Assert.Equal(note.GlobalID, new Note(noteID, "again").GlobalID);
        Note loaded = new Note(noteID);
        // A note's Location is its NoteId. Loading it brings back Who as Author and NoteDate as
        // CreationDate.
        Assert.Equal(noteID, loaded.Location);
        Assert.Equal("Ann", loaded.Author);
        Assert.Equal(new DateTime(2024, 5, 1), loaded.CreationDate);
        loaded.Rename("Called");
        Assert.Equal("Called", KB.Scalar("SELECT Description FROM Note WHERE NoteId=" + noteID));
    }

    [Fact]
    public void AnObjectTheDatabaseRefusesIsNotMadeWithoutIDs()
    {
        string dir = TestPaths.NewFolder();

        // A page's title, a file's and a folder's description and a mail's entry ID may not be NULL.
        Assert.Throws<System.Data.SqlClient.SqlException>(() => new WebPage(KB.Unique("http://example.com/u/"), null));
        Assert.Throws<System.Data.SqlClient.SqlException>(() => new RalvaVan.File(Path.Combine(dir, "b.txt"), null));
        Assert.Throws<System.Data.SqlClient.SqlException>(() => new Folder(dir, null));
        Assert.Throws<System.Data.SqlClient.SqlException>(() => new Email(null, "No entry"));
    }

    [Fact]
    public void TheContentTablesHoldTheCollectionsObjectsByLocalID()
    {
        RalvaVanDB db = KB.Session();
        string dir = TestPaths.NewFolder();
        WebPage page = new WebPage(KB.Unique("http://example.com/t/"), "Table page");
        RalvaVan.File file = new RalvaVan.File(Path.Combine(dir, "a.txt"), "a.txt");
        Folder folder = new Folder(dir, "docs");
        Email email = new Email(KB.Unique("entry"), "Agenda");
        Note note = new Note(KB.Scalar("INSERT INTO Note(Description) VALUES ('Todo') SELECT SCOPE_IDENTITY()").ToString(), "Todo");
        string talk = KB.Scalar("INSERT INTO Conference(ConferenceTitle, SessionTitle, PresentationTitle) VALUES ('Conf', 'Morning', 'Talk') SELECT SCOPE_IDENTITY()").ToString();
        // The conference gets its GlobalID row by a direct insert of Conference.Type, with the new
        // conference's identity as LocalID.
        string talkID = KB.Scalar("INSERT INTO GlobalID([Type], LocalID) VALUES (" + Conference.Type + ", " + talk + ") SELECT SCOPE_IDENTITY()").ToString();
        KeyString topic = db.GetKeyString(KB.Unique("topic"));
        // The topic's GlobalID and all six object GlobalIDs are passed to KB.Collection before the
        // topic is added to the inquiry.
        KB.Collection(topic.GlobalID, page.GlobalID, file.GlobalID, folder.GlobalID, email.GlobalID, note.GlobalID, talkID);
        db.AddToInquiry(topic.GlobalID, topic.Value);

        // Each table class is built from the local IDs that GetCollectionObjectLocalIDs returns
        // for one type. Row then checks that the table holds only this test's object.
        Assert.Equal("Table page", Row(new WebPageTable(db.GetCollectionObjectLocalIDs(WebPage.Type, CollectionTableFilter.All)).Table, page.GlobalID)["Title"]);
        Assert.Equal(Path.Combine(dir, "a.txt"), Row(new FileTable(db.GetCollectionObjectLocalIDs(RalvaVan.File.Type, CollectionTableFilter.All)).Table, file.GlobalID)["Path"]);
        Assert.Equal(dir, Row(new FolderTable(db.GetCollectionObjectLocalIDs(Folder.Type, CollectionTableFilter.All)).Table, folder.GlobalID)["Path"]);
        Assert.Equal("Agenda", Row(new EmailTable(db.GetCollectionObjectLocalIDs(Email.Type, CollectionTableFilter.All)).Table, email.GlobalID)["Subject"]);
        Assert.Equal("Todo", Row(new NoteTable(db.GetCollectionObjectLocalIDs(Note.Type, CollectionTableFilter.All)).Table, note.GlobalID)["Description"]);
        DataRow row = Row(new ConferenceTable(db.GetCollectionObjectLocalIDs(Conference.Type, CollectionTableFilter.All)).Table, talkID);
        Assert.Equal("Talk Conf Morning", row["PresentationTitle"] + " " + row["ConferenceTitle"] + " " + row["SessionTitle"]);
        // A list text of (NULL) yields a table with no rows.
        Assert.Empty(new WebPageTable("(NULL)").Table.Rows);
    }

    /// <summary>
    /// Asserts that the table has exactly one row and that its GlobalID column matches, then
    /// returns that row for column checks.
    /// </summary>
    static DataRow Row(DataTable table, string globalID)
    {
        Assert.Single(table.Rows);
        Assert.Equal(globalID, table.Rows[0]["GlobalID"].ToString());
        return table.Rows[0];
    }
}

/// <summary>
/// The paste buffer, with the test as its owner (the page that loads it), and 010's lists.
/// </summary>
public class RalvaVanPocketTests
{
    public RalvaVanPocketTests()
    {
        KB.Setup();
    }

    [Fact]
    public void ThePocketKeepsTheUsersObjectsCountsThemAndEmptiesAgain()
    {
        // PasteBuffer is emptied first so that the counts below start from zero.
        KB.Scalar("DELETE FROM PasteBuffer");
        KeyString topic = KB.Session().GetKeyString(KB.Unique("topic"));
        WebPage page = new WebPage(KB.Unique("http://example.com/k/"), "Kept");
        WebPage second = new WebPage(KB.Unique("http://example.com/k/"), "Second");
        Pocket pocket = new Pocket();
        // The OnRefresh handler supplies the pocket's data. It loads all of PasteBuffer, gives the
        // pocket an adapter whose DeleteCommand removes rows by GlobalID, and returns the filled
        // DataSet.
        pocket.OnRefresh += delegate(object sender, EventArgs e)
        {
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(new DatabaseClient().DBConnectionString);
            System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter("SELECT * FROM PasteBuffer", conn);
            adapter.DeleteCommand = new System.Data.SqlClient.SqlCommand("DELETE FROM PasteBuffer WHERE GlobalID=@g", conn);
            adapter.DeleteCommand.Parameters.Add("@g", SqlDbType.BigInt, 8, "GlobalID");
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            pocket.SetDataAdapter(adapter);
            return ds;
        };

        pocket.AddObject(page.GlobalID, page.LocalID, WebPage.Type, page.Description);
        pocket.AddObject(second.GlobalID, second.LocalID, WebPage.Type, second.Description);
        pocket.AddObject(topic.GlobalID, topic.LocalID, KeyString.Type, topic.Value);
        pocket.Refresh();

        // There are three objects: one key string and two content objects. KeyStringIDs lists the
        // topic's GlobalID in parentheses.
        Assert.Equal(3, pocket.Count);
        Assert.Equal(1, pocket.KeyStringCount);
        Assert.Equal(2, pocket.ContentObjectCount);
        Assert.Equal("(" + topic.GlobalID + ")", pocket.KeyStringIDs);
        // A list that also holds the item x removes no row from PasteBuffer.
        pocket.RemoveObjects(new StringList("(" + page.GlobalID + ",x)"));
        Assert.Equal(3, KB.Scalar("SELECT COUNT(*) FROM PasteBuffer"));
        // A list holding only the second page's GlobalID removes its row, leaving two.
        pocket.RemoveObjects(new StringList("(" + second.GlobalID + ")"));
        Assert.Equal(2, pocket.ObjectCount);
        Assert.Equal(2, KB.Scalar("SELECT COUNT(*) FROM PasteBuffer"));
        pocket.Clear();
        Assert.Equal(0, pocket.Count);
        Assert.Equal(0, KB.Scalar("SELECT COUNT(*) FROM PasteBuffer"));

        pocket.AddObject(page.GlobalID, page.LocalID, WebPage.Type, page.Description);
        // RemoveSelected after a fresh add leaves the table empty as well.
        pocket.RemoveSelected();
        Assert.Equal(0, KB.Scalar("SELECT COUNT(*) FROM PasteBuffer"));
    }

    [Fact]
    public void AnObjectAddedByLocalIDIsStoredUnderItsGlobalID()
    {
        KB.Scalar("DELETE FROM PasteBuffer");
        WebPage page = new WebPage(KB.Unique("http://example.com/a/"), "Added");
        Pocket pocket = new Pocket();

        // Given no GlobalID, the pocket stores the row under the page's GlobalID, found from its
        // local ID and type.
        pocket.AddObject(page.LocalID, WebPage.Type, page.Description);

        Assert.Equal(page.GlobalID, KB.Scalar("SELECT GlobalID FROM PasteBuffer WHERE LocalID='" + page.LocalID + "' AND ObjectType=" + WebPage.Type).ToString());
        Assert.False(pocket.IsConnected());
        // An unknown local ID makes AddObject throw a SqlException.
        Assert.Throws<System.Data.SqlClient.SqlException>(() => pocket.AddObject("999999999", WebPage.Type, "unknown"));
    }

    [Fact]
    public void StringListsReadTheirOwnTextBackAndQueuesKeepTheNewest()
    {
        StringList sl = new StringList("(5,6,5)");

        // Duplicates are dropped and first-seen order is kept: (5,6,5) reads back as (5,6).
        Assert.Equal("(5,6)", sl.ToString());
        Assert.Equal("(NULL)", new StringList("(null)").ToString());
        // Intersection keeps only the items found in both lists, and the second list is parsed
        // without its parentheses.
        Assert.Equal("(6)", StringList.Intersection(sl, new StringList("6,7")).ToString());
        // A StringQueue of size 2 holds at most two items, so the three words give a count of 2.
        Assert.Equal(2, new StringQueue(2, "a b  c").Count);
    }
}
