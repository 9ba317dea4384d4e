using System;
using System.Collections;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using FenneTro;
using Ralvavan.MagicFolder;
using Logger = Ralvavan.MagicFolder.Logger;
using Xunit;

/// <summary>
/// Test helper: a user database as FenneTro's "Add..." makes one, through its SQLEngine set up from
/// FenneTro.exe.config: a new user, and its database picture + UserID built by the user script.
/// Needs the SQL Server stand-in running with PCSECRETARY (see README).
/// </summary>
public static class UserDatabase
{
    static string Setting(string key)
    {
        return ConfigurationManager.OpenExeConfiguration(typeof(SQLEngine).Assembly.Location).AppSettings.Settings[key].Value;
    }

    /// <summary>
    /// The new database's name. With idEndingInZero the user's ID ends in 0, so that the name is
    /// some DBPrefix followed by "0", as CyraRix names its database; the users made on the way are
    /// dropped again.
    /// </summary>
    public static string New(bool idEndingInZero)
    {
        IDbEngine engine = new SQLEngine();
        engine.SetDbPicture(Setting("DbPicture"));
        Assert.True(engine.SetConnection(Setting("Connection")));
        long uid;
        do
            uid = engine.CreateUser(Guid.NewGuid().ToString("N") + "@example.com", "Magic", "Folder", Utils.MD5Hash2("pw"));
        while (idEndingInZero && uid > 0 && uid % 10 != 0 && engine.DropUser(uid) == uid);
        Assert.True(uid > 0);
        return engine.GetDbPicture() + uid;
    }

    public static string Connection(string database)
    {
        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(Setting("Connection"));
        builder.InitialCatalog = database;
        return builder.ConnectionString;
    }

    /// <summary>The first column of each row the query returns, as text.</summary>
    public static string[] Rows(string database, string sql)
    {
        ArrayList rows = new ArrayList();
        using (SqlConnection conn = new SqlConnection(Connection(database)))
        {
            conn.Open();
            using (SqlDataReader dr = new SqlCommand(sql, conn).ExecuteReader())
                while (dr.Read())
                    rows.Add(Convert.ToString(dr[0]));
        }
        return (string[])rows.ToArray(typeof(string));
    }
}

/// <summary>
/// 005's MagicFolder filing topics and URIs into a user database made by FenneTro's script.
/// </summary>
public class MagicFolderTests
{
    readonly string database = UserDatabase.New(false);

    MagicFolder Save(Logger log, params string[] topics)
    {
        MagicFolder folder = new MagicFolder(UserDatabase.Connection(database), log);
        foreach (string topic in topics)
            folder.addTopic(topic);
        folder.Save();
        return folder;
    }

    /// <summary>"Type GlobalID" of each row the folder links to.</summary>
    string[] Links(string folderID)
    {
        return UserDatabase.Rows(database, "SELECT CAST(Type AS NVARCHAR(5)) + ' ' + CAST(ToGlobalID AS NVARCHAR(25)) FROM CollectionView WHERE FromGlobalID = " + folderID + " ORDER BY Type, ToGlobalID");
    }

    [Fact]
    public void AFolderIsSavedWithItsTopicsAndUrisAndFoundAgain()
    {
        string file = Path.Combine(TestPaths.NewFolder(), "minutes.doc");
        MagicFolder folder = Save(null, "red car", "blue boat");
        folder.AddUri(file);
        folder.AddUri("http://example.com/page", "Example page");
        folder.SaveUriToDatabase();

        string[] links = Links(folder.ID);
        Assert.Equal(new[] { "3", "3", "4", "6", "7" }, Array.ConvertAll(links, l => l.Split(' ')[0]));
        Assert.Equal("4 " + folder.ID, links[2]);
        Assert.Equal(new[] { "blue boat", "red car" }, UserDatabase.Rows(database, "SELECT [Value] FROM KeyStringView WHERE GlobalID IN (SELECT ToGlobalID FROM Network WHERE FromGlobalID = " + folder.ID + ") ORDER BY [Value]"));
        Assert.Equal(new[] { file + " minutes.doc" }, UserDatabase.Rows(database, "SELECT Path + ' ' + Description FROM FileTable"));
        Assert.Equal(new[] { "http://example.com/page Example page" }, UserDatabase.Rows(database, "SELECT URL + ' ' + Title FROM WebPage"));

        // the same input again finds every row it made
        string[] ids = UserDatabase.Rows(database, "SELECT GlobalID FROM GlobalID");
        MagicFolder again = Save(null, "blue boat", "red car");
        again.AddUri(file);
        again.AddUri("http://example.com/page", "Example page");
        again.SaveUriToDatabase();
        Assert.Equal(folder.ID, again.ID);
        Assert.Equal(links, Links(again.ID));
        Assert.Equal(ids, UserDatabase.Rows(database, "SELECT GlobalID FROM GlobalID"));
    }

    [Fact]
    public void AFolderIsFoundOnlyByTheSameTopicsWithTheirWordsInOrder()
    {
        string folder = Save(null, "red car", "blue boat").ID;

        Assert.Equal(folder, Save(null, "blue \t boat", "red  car", "red car").ID);
        string otherOrder = Save(null, "car red", "blue boat").ID;
        string oneMore = Save(null, "red car", "blue boat", "green").ID;
        string oneLess = Save(null, "red car").ID;

        Assert.Equal(5, new[] { folder, otherOrder, oneMore, oneLess, null }.Distinct().Count());
        Assert.Equal(new[] { "blue boat", "car red", "green", "red car" }, UserDatabase.Rows(database, "SELECT [Value] FROM KeyStringView ORDER BY [Value]"));
        Assert.Equal(new[] { "blue", "boat", "car", "green", "red" }, UserDatabase.Rows(database, "SELECT Keyword FROM Keyword ORDER BY Keyword"));
    }

    [Fact]
    public void ATopicWithoutWordsIsNotAdded()
    {
        string folder = Save(null, "red car").ID;

        Assert.NotNull(folder);
        Assert.Equal(folder, Save(null, "red car", "").ID);
    }

    [Fact]
    public void AFolderWhoseLinksCannotBeWrittenIsRolledBackWithoutAnID()
    {
        // a Network table with a further column that takes no NULL, so no link can be inserted
        UserDatabase.Rows(database, "DROP TABLE Network");
        UserDatabase.Rows(database, "CREATE TABLE Network (FromGlobalID bigint NOT NULL, ToGlobalID bigint NOT NULL, Note nvarchar(50) NOT NULL)");
        string path = Path.Combine(TestPaths.NewFolder(), "magicfolder.log");
        Logger log = new Logger(path);

        MagicFolder folder = Save(log, "red car");
        log.Close();

        Assert.Null(folder.ID);
        Assert.Empty(UserDatabase.Rows(database, "SELECT GlobalID FROM GlobalID"));
        Assert.Contains("MagicFolder.CreateMagicFolderInDatabase():\tCannot insert the value NULL", File.ReadAllText(path));
    }

    [Fact]
    public void AUriThatIsNotAbsoluteIsRefusedBeforeItIsListed()
    {
        MagicFolder folder = Save(null, "red car");
        folder.AddUri("http://example.com/");

        Assert.Throws<UriFormatException>(() => folder.AddUri("docs/minutes.doc"));
        Assert.Throws<UriFormatException>(() => folder.AddUri("minutes.doc", "Minutes"));

        folder.SaveUriToDatabase();
        Assert.Equal(new[] { "http://example.com/" }, UserDatabase.Rows(database, "SELECT URL FROM WebPage"));
        Assert.Empty(UserDatabase.Rows(database, "SELECT Path FROM FileTable"));
    }

    [Fact]
    public void FailuresAreWrittenToTheLogAndRolledBack()
    {
        string path = Path.Combine(TestPaths.NewFolder(), "magicfolder.log");
        Logger log = new Logger(path);

        // a database without the user script's tables
        MagicFolder folder = new MagicFolder(UserDatabase.Connection("master"), log);
        folder.addTopic("red car");
        folder.Save();
        Assert.Null(folder.ID);

        // URIs saved before their folder have no folder to link to
        MagicFolder unsaved = new MagicFolder(UserDatabase.Connection(database), log);
        unsaved.AddUri("http://example.com/");
        unsaved.SaveUriToDatabase();
        log.Close();

        // each entry in its order (Mono's SqlClient gives the server's message twice, a line each)
        string text = File.ReadAllText(path);
        int at = 0;
        foreach (string entry in new[] { "Keyword.Save():\tInvalid object name 'Keyword'.", "Topic.Save():\tInvalid object name 'Keyword'.",
            "MagicFolder.Save()\t:Invalid object name 'Keyword'.", "Magic Folder  Failed.", "MagicFolder.SaveUriToDatabase():\t", "Failed To Save URI: http://example.com/" })
        {
            at = text.IndexOf(entry, at);
            Assert.True(at >= 0, entry);
        }
        Assert.Empty(UserDatabase.Rows(database, "SELECT URL FROM WebPage"));
        Assert.Empty(UserDatabase.Rows(database, "SELECT GlobalID FROM GlobalID"));
    }
}
