/*
 * Checks CyraRix's Keystring, User and MagicFolder objects against a fresh user database, reading
 * the rows they leave with plain SQL. CyraRix takes its database from the DBPrefix setting, so
 * CyraRixCaller runs it in a separate application domain whose config file names that prefix, and
 * the tests call it across the domain boundary as a MarshalByRefObject. All tests share one
 * database and one caller built once in static fields, so each test uses its own words and user
 * IDs to stay independent.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using CyraRix;
using Xunit;

/// <summary>
/// Test helper: CyraRix called as a program calls it, in an application domain of its own whose
/// settings give DBPrefix, so that it works in the database DBPrefix + "0".
/// </summary>
public class CyraRixCaller : MarshalByRefObject
{
    public static CyraRixCaller In(string database)
    {
        string config = Path.Combine(TestPaths.NewFolder(), "caller.config");
        // Drops the last character of the database name to form the prefix: a database named abc0
        // gives the prefix abc.
        File.WriteAllText(config, "<configuration><appSettings><add key=\"DBPrefix\" value=\"" + database.Substring(0, database.Length - 1) + "\" /></appSettings></configuration>");
        AppDomainSetup setup = new AppDomainSetup();
        // The same base directory lets the new domain load this test assembly and CyraRix.
        setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
        setup.ConfigurationFile = config;
        AppDomain domain = AppDomain.CreateDomain(database, null, setup);
        // Creates the caller inside the new domain and returns a proxy, so every call runs there
        // with that domain's settings.
        return (CyraRixCaller)domain.CreateInstanceAndUnwrap(typeof(CyraRixCaller).Assembly.FullName, typeof(CyraRixCaller).FullName);
    }

    public string Keystring(string phrase)
    {
        // Only the GlobalID string comes back across the domain boundary.
        return new Keystring(phrase).GlobalID;
    }

    public string User(string uid)
    {
        return new User(uid).GlobalID;
    }

    public string MagicFolder(string user, params string[] topics)
    {
        return new MagicFolder(new ArrayList(topics), user).GlobalID;
    }
}

/// <summary>
/// 017's key strings, users and magic folders in a user database made by FenneTro's script.
/// </summary>
public class CyraRixTests
{
    static readonly string database = UserDatabase.New(true);
    /// <summary>
    /// Must follow the database field, since the caller is built from its name; static initializers
    /// run in textual order.
    /// </summary>
    static readonly CyraRixCaller cyraRix = CyraRixCaller.In(database);

    static string[] Rows(string sql)
    {
        return UserDatabase.Rows(database, sql);
    }

    [Fact]
    public void APhraseIsFoundByItsWordsInTheirOrderAndGetsANewAccessTime()
    {
        // Double space and tab are expected to collapse: the stored value is the words joined by
        // single spaces, and type 3 marks a key string.
        string phrase = cyraRix.Keystring("red  fast\tcar");

        Assert.Equal(new[] { "red fast car" }, Rows("SELECT [Value] FROM KeyStringView WHERE GlobalID = " + phrase));
        Assert.Equal(new[] { "3" }, Rows("SELECT Type FROM GlobalID WHERE GlobalID = " + phrase));
        // Back-dates the access time so the second lookup can be seen to refresh it.
        Rows("UPDATE GlobalID SET LastAccess = '2001-02-03' WHERE GlobalID = " + phrase);

        Assert.Equal(phrase, cyraRix.Keystring("red fast car"));
        Assert.Equal(new[] { "0" }, Rows("SELECT COUNT(*) FROM GlobalID WHERE LastAccess < '2002-01-01' AND GlobalID = " + phrase));

        string otherOrder = cyraRix.Keystring("car fast red");
        string fewerWords = cyraRix.Keystring("red fast");
        // Word order and word count both matter: the three phrases get three different IDs, while
        // each keyword is stored only once.
        Assert.Equal(3, new[] { phrase, otherOrder, fewerWords }.Distinct().Count());
        Assert.Equal(new[] { "car fast red" }, Rows("SELECT [Value] FROM KeyStringView WHERE GlobalID = " + otherOrder));
        Assert.Equal(new[] { "car", "fast", "red" }, Rows("SELECT Keyword FROM Keyword WHERE Keyword IN ('red', 'fast', 'car') ORDER BY Keyword"));
    }

    [Fact]
    public void AUserIsFoundByItsIDOrMade()
    {
        string ada = cyraRix.User("ada@example.com");

        // Type 7 marks a user, stored as a WebPage row whose URL and title are both the given ID.
        Assert.Equal(new[] { "7 ada@example.com ada@example.com" }, Rows("SELECT CAST(Type AS NVARCHAR(5)) + ' ' + URL + ' ' + Title FROM GlobalID INNER JOIN WebPage ON GlobalID.LocalID = WebPage.LocalID WHERE GlobalID = " + ada));
        Assert.Equal(ada, cyraRix.User("ada@example.com"));
        Assert.NotEqual(ada, cyraRix.User("bo@example.com"));
    }

    [Fact]
    public void AFolderIsFoundByExactlyItsTopicsAndLinksEachUser()
    {
        string red = cyraRix.Keystring("red boat"), blue = cyraRix.Keystring("blue boat"), green = cyraRix.Keystring("green boat");
        string ada = cyraRix.User("ada@example.org"), bo = cyraRix.User("bo@example.org");

        string folder = cyraRix.MagicFolder(ada, red, blue);

        // Links come sorted by type, then ID: the two key strings, the folder itself, then the
        // user.
        Assert.Equal(new[] { "3 " + red, "3 " + blue, "4 " + folder, "7 " + ada }, Links(folder));
        // Topics in another order find the same folder, and the second user is added to its links.
        Assert.Equal(folder, cyraRix.MagicFolder(bo, blue, red));
        Assert.Equal(new[] { "3 " + red, "3 " + blue, "4 " + folder, "7 " + ada, "7 " + bo }, Links(folder));
        string oneMore = cyraRix.MagicFolder(ada, red, blue, green);
        string oneLess = cyraRix.MagicFolder(ada, red);
        Assert.NotEqual(folder, oneMore);
        Assert.NotEqual(folder, oneLess);
        Assert.NotEqual(oneMore, oneLess);
        Assert.Equal(oneMore, cyraRix.MagicFolder(ada, green, red, blue));
        // No topics give an empty string rather than a folder.
        Assert.Equal("", cyraRix.MagicFolder(ada));
    }

    static string[] Links(string folder)
    {
        // The casts make one text column "type id" per link so the result compares as plain
        // strings.
        return Rows("SELECT CAST(Type AS NVARCHAR(5)) + ' ' + CAST(ToGlobalID AS NVARCHAR(25)) FROM CollectionView WHERE FromGlobalID = " + folder + " ORDER BY Type, ToGlobalID");
    }
}
