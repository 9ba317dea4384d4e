/*
 * Exercises FenneTro's SQLEngine against a live SQL Server: Engine configures it from
 * FenneTro.exe.config's appSettings, the tests call user and password methods through IDbEngine,
 * and Scalar and Databases read the results over separate SqlClient connections. Each user's own
 * database is named by the engine's picture followed by the user ID, which is how the tests find
 * and drop it. E-mails are made from fresh GUIDs so tests can share the server and rerun without
 * clashing.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data.SqlClient;
using FenneTro;
using Xunit;

/// <summary>
/// FenneTro's jobs through SQLEngine, set up from FenneTro.exe.config as FormMain sets it up. They
/// need the SQL Server stand-in running with PCSECRETARY (see README).
/// </summary>
public class FenneTroTests
{
    static string Setting(string key)
    {
        // Reads FenneTro's own config file beside its assembly, not the test runner's config.
        return ConfigurationManager.OpenExeConfiguration(typeof(SQLEngine).Assembly.Location).AppSettings.Settings[key].Value;
    }

    internal static IDbEngine Engine()
    {
        IDbEngine engine = new SQLEngine();
        engine.SetDescription(Setting("Description"));
        engine.SetSite(Setting("Site"));
        engine.SetDbPicture(Setting("DbPicture"));
        // SetConnection returns false on failure, so a server that cannot be reached fails here
        // rather than deep in a test.
        Assert.True(engine.SetConnection(Setting("Connection")));
        return engine;
    }

    static object Scalar(string database, string sql)
    {
        // Points the configured connection at another database by replacing its
        // "database=PCSECRETARY" text, so the configured string must contain exactly that text.
        using (SqlConnection conn = new SqlConnection(Setting("Connection").Replace("database=PCSECRETARY", "database=" + database)))
        {
            conn.Open();
            // ExecuteScalar gives the first column of the first row, or null when there is none,
            // so the same helper also runs statements that return nothing.
            return new SqlCommand(sql, conn).ExecuteScalar();
        }
    }

    static string[] Databases()
    {
        ArrayList names = new ArrayList();
        using (SqlConnection conn = new SqlConnection(Setting("Connection")))
        {
            conn.Open();
            using (SqlDataReader dr = new SqlCommand("exec sp_databases", conn).ExecuteReader())
                while (dr.Read())
                    names.Add(dr.GetString(0).ToLower());
        }
        return (string[])names.ToArray(typeof(string));
    }

    internal static string NewEmail()
    {
        // The "N" format gives 32 hex digits without hyphens, making an address no earlier run
        // used.
        return Guid.NewGuid().ToString("N") + "@example.com";
    }

    static DBUser Find(IDbEngine engine, long uid)
    {
        ArrayList users = new ArrayList();
        // EnumUsers fills the list through ref; a null result means the user is not listed.
        engine.EnumUsers(ref users);
        foreach (DBUser user in users)
            if (user.UserId == uid)
                return user;
        return null;
    }

    [Fact]
    public void CreatingAUserListsItAndBuildsItsDatabaseFromTheScript()
    {
        IDbEngine engine = Engine();
        string email = NewEmail();

        // The password goes in already hashed with MD5Hash2, and the same hash is expected back in
        // UserTable.
        long uid = engine.CreateUser(email, "Ada", "Lovelace", Utils.MD5Hash2("secret"));

        Assert.True(uid > 0);
        DBUser user = Find(engine, uid);
        Assert.Equal(email, user.Email);
        Assert.Equal("Ada", user.FirstName);
        Assert.Equal("Lovelace", user.LastName);
        Assert.Equal(Utils.MD5Hash2("secret"), Scalar("PCSECRETARY", "SELECT Password FROM UserTable WHERE UserID = " + uid));
        // A new user's Status is expected to be int.MaxValue.
        Assert.Equal(2147483647, Scalar("PCSECRETARY", "SELECT Status FROM UserTable WHERE UserID = " + uid));

        // The script's tables, function and views are there: key strings join their keywords in
        // Seq order and stop at the first gap.
        string db = engine.GetDbPicture() + uid;
        // KeyString gives keyword 1 at Seq 1, keyword 2 at Seq 2 and keyword 3 at Seq 4; with Seq
        // 3 missing the view stops after "red car" and leaves out "fast".
        Scalar(db, "INSERT INTO Keyword(Keyword) VALUES ('red') INSERT INTO Keyword(Keyword) VALUES ('car') INSERT INTO Keyword(Keyword) VALUES ('fast') " +
            "INSERT INTO KeyString(GlobalID, KeywordID, Seq) VALUES (7, 1, 1) INSERT INTO KeyString(GlobalID, KeywordID, Seq) VALUES (7, 2, 2) " +
            "INSERT INTO KeyString(GlobalID, KeywordID, Seq) VALUES (7, 3, 4)");
        Assert.Equal("red car", Scalar(db, "SELECT [Value] FROM KeyStringView WHERE GlobalID = 7"));
        // Letters is expected to hold the keyword's length, 4 for "fast".
        Assert.Equal(4, Scalar(db, "SELECT Letters FROM Keyword WHERE Keyword = 'fast'"));
        Scalar(db, "INSERT INTO Conference(ConferenceTitle) VALUES ('Only a title')");
        // Complete defaults to false for a conference given only a title.
        Assert.Equal(false, Scalar(db, "SELECT Complete FROM Conference"));
        foreach (string table in new string[] { "WebPage", "EmailTable", "FileTable", "FolderTable", "GlobalID", "Network", "NetworkType", "NodeType", "Note", "PasteBuffer", "CollectionView" })
            Assert.Equal(1, Scalar(db, "SELECT COUNT(*) FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[" + table + "]')"));

        // a second user with the same e-mail is refused
        Assert.Equal(-2, engine.CreateUser(email, "Other", "User", Utils.MD5Hash2("x")));
    }

    [Fact]
    public void UpdatingAUserReplacesThePasswordHashOnlyWhenOneIsGiven()
    {
        IDbEngine engine = Engine();
        long uid = engine.CreateUser(NewEmail(), "Ann", "Old", Utils.MD5Hash2("first"));
        string email = NewEmail();

        // An empty hash keeps the old password, the call returns the user ID, and the apostrophe
        // in the last name must survive the update.
        Assert.Equal(uid, engine.UpdateUser(uid, email, "Ann", "O'Neil", ""));

        DBUser user = Find(engine, uid);
        Assert.Equal(email, user.Email);
        Assert.Equal("O'Neil", user.LastName);
        Assert.Equal(Utils.MD5Hash2("first"), Scalar("PCSECRETARY", "SELECT Password FROM UserTable WHERE UserID = " + uid));
        engine.UpdateUser(uid, email, "Ann", "O'Neil", Utils.MD5Hash2("second"));
        Assert.Equal(Utils.MD5Hash2("second"), Scalar("PCSECRETARY", "SELECT Password FROM UserTable WHERE UserID = " + uid));
    }

    [Fact]
    public void CheckUserCountsOtherUsersWithTheEmail()
    {
        IDbEngine engine = Engine();
        string email = NewEmail();
        long uid = engine.CreateUser(email, "Bo", "Check", Utils.MD5Hash2("pw"));

        Assert.Equal(1, engine.CheckUser(email));
        // The e-mail match ignores case, and passing the user's own ID leaves that user out of the
        // count.
        Assert.Equal(1, engine.CheckUser(email.ToUpper()));
        Assert.Equal(0, engine.CheckUser(email, uid));
        Assert.Equal(0, engine.CheckUser(NewEmail()));
    }

    [Fact]
    public void DroppingAUserDropsItsDatabaseAndItsRow()
    {
        IDbEngine engine = Engine();
        long uid = engine.CreateUser(NewEmail(), "Cy", "Gone", Utils.MD5Hash2("pw"));
        string db = engine.GetDbPicture() + uid;

        Assert.Equal(uid, engine.DropUser(uid));

        Assert.Null(Find(engine, uid));
        Assert.DoesNotContain(db, Databases());
    }

    [Fact]
    public void DroppingAUserWhoseDatabaseIsGoneDeletesTheRow()
    {
        IDbEngine engine = Engine();
        long uid = engine.CreateUser(NewEmail(), "Di", "Orphan", Utils.MD5Hash2("pw"));
        // Drops the user database outside the engine, so DropUser must still remove the row when
        // its database is already gone.
        Scalar("master", "DROP DATABASE " + engine.GetDbPicture() + uid);

        Assert.Equal(uid, engine.DropUser(uid));

        Assert.Null(Find(engine, uid));
    }

    [Fact]
    public void DroppingAUserWhosePictureHasCapitalsDropsItsDatabase()
    {
        IDbEngine engine = Engine();
        // A picture with capitals; Databases lower-cases names, so "pcsec" plus the ID is what
        // shows the database exists.
        engine.SetDbPicture("PcSec");
        long uid = engine.CreateUser(NewEmail(), "Ed", "Upper", Utils.MD5Hash2("pw"));
        Assert.Contains("pcsec" + uid, Databases());

        Assert.Equal(uid, engine.DropUser(uid));

        Assert.DoesNotContain("pcsec" + uid, Databases());
    }

    [Fact]
    public void UserDatabasesAreFoundBesideOneWhoseNameNeedsBrackets()
    {
        // A database whose name has a space sits beside the user databases; creating and dropping
        // a user beside it must show no message box, and the finally block drops it again.
        Scalar("master", "CREATE DATABASE [Old Archive]");
        try
        {
            IDbEngine engine = Engine();
            long uid = 0;

            var boxes = Dialogs.CloseAll(() => uid = engine.CreateUser(NewEmail(), "Fay", "Beside", Utils.MD5Hash2("pw")));
            boxes.AddRange(Dialogs.CloseAll(() => engine.DropUser(uid)));

            Assert.Empty(boxes);
            Assert.DoesNotContain(engine.GetDbPicture() + uid, Databases());
        }
        finally
        {
            Scalar("master", "DROP DATABASE [Old Archive]");
        }
    }

    [Fact]
    public void TheAdminPasswordAndItsHintAreSetAndReadBack()
    {
        // Dropping the Parameters table first makes isAdminPasswordSet start false, however
        // earlier runs left it.
        Scalar("PCSECRETARY", "IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[Parameters]')) DROP TABLE Parameters");
        IDbEngine engine = Engine();
        Assert.False(engine.isAdminPasswordSet());

        Assert.True(engine.SetPassword(Utils.MD5Hash2("admin"), "the usual"));

        Assert.True(engine.isAdminPasswordSet());
        Assert.Equal(Utils.MD5Hash2("admin"), engine.GetPassword());
        Assert.Equal("the usual", engine.GetPasswordHint());
        // The hint's apostrophe checks that quoting also holds when an existing password is
        // replaced.
        Assert.True(engine.SetPassword(Utils.MD5Hash2("other"), "it's new"));
        Assert.Equal(Utils.MD5Hash2("other"), engine.GetPassword());
        Assert.Equal("it's new", engine.GetPasswordHint());
    }

    [Fact]
    public void ABadConnectionIsReportedToTheUser()
    {
        IDbEngine engine = new SQLEngine();
        bool ok = true;

        // The failure is reported in a message box whose text starts with the engine's prefix and
        // SQL Server's own error.
        var boxes = Dialogs.CloseAll(() => ok = engine.SetConnection(Setting("Connection").Replace("database=PCSECRETARY", "database=NoSuchDatabase")));

        Assert.False(ok);
        Assert.StartsWith("Manage Users: MSSQLEngine.SetConnection: Cannot open database \"NoSuchDatabase\" requested by the login.", Assert.Single(boxes));
    }
}
