/*
 * Tests a RalvaVanDB session against a database that KB prepares. KB.Session opens the session,
 * KB.Unique makes text that no earlier row can match, KB.Collection returns the GlobalID of a new
 * collection linked to the given IDs, and KB.Scalar reads or changes rows directly. The tests
 * follow objects from key strings into the inquiry. From the inquiry's selected objects they go on
 * to the collections that link to all of them, and then to renaming, removing, filing new objects
 * and the context XML. ID lists are compared as parenthesised comma lists such as "(12,15)", and
 * "(NULL)" is what an empty list reads as.
 */
using System;
using System.Data;
using RalvaVan;
using Xunit;

/// <summary>
/// RalvaVanDB sessions: key strings, the keyword search, the inquiry and its collections.
/// </summary>
public class RalvaVanSessionTests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so KB.Setup runs again before each one.
    /// </summary>
    public RalvaVanSessionTests()
    {
        KB.Setup();
    }

    [Fact]
    public void GetKeyStringFindsTheExactPhraseOrCreatesIt()
    {
        RalvaVanDB db = KB.Session();
        // A unique word keeps the phrase from matching key strings made by other tests or earlier
        // runs.
        string word = KB.Unique("red");

        KeyString ks = db.GetKeyString(word + " car");

        Assert.NotEqual("", ks.GlobalID);
        Assert.Equal(word + " car", ks.Value);
        // Leading, trailing and repeated spaces are dropped before the lookup, so the padded text
        // finds the same row and makes no new one.
        Assert.Equal(ks.GlobalID, db.GetKeyString("  " + word + "   car ").GlobalID);
        // The stored Value is the cleaned phrase, with single spaces between words.
        Assert.Equal(word + " car", KB.Scalar("SELECT [Value] FROM KeyStringView WHERE GlobalID=" + ks.GlobalID));
        // The match is on the whole phrase in order, so reversing the words gives a different key
        // string.
        Assert.NotEqual(ks.GlobalID, db.GetKeyString("car " + word).GlobalID);
        // A longer phrase and, on the next line, one of the words alone are also separate key
        // strings.
        Assert.NotEqual(ks.GlobalID, db.GetKeyString(word + " car fast").GlobalID);
        Assert.NotEqual(ks.GlobalID, db.GetKeyString(word).GlobalID);
        // The word appears in four phrases but has one Keyword row, so phrases share their words.
        Assert.Equal(1, KB.Scalar("SELECT COUNT(*) FROM Keyword WHERE Keyword='" + word + "'"));
    }

    [Fact]
    public void TheKeywordSearchListsTheWordsThatBeginWithTheText()
    {
        RalvaVanDB db = KB.Session();
        string word = KB.Unique("kw");
        // One phrase holds two words with the same prefix, so a search for the prefix should
        // return both.
        db.GetKeyString(word + "a " + word + "b");

        DataTable dt = db.GetKeywordTable(word);

        // The words come back in order, the "a" word before the "b" word.
        Assert.Equal(new[] { word + "a", word + "b" }, Column(dt, "Keyword"));
        // Blank text runs no search and returns the very table from the last call, not a copy.
        Assert.Same(dt, db.GetKeywordTable("  "));
        // Text that begins no word gives an empty table, not null.
        Assert.Empty(db.GetKeywordTable(KB.Unique("none")).Rows);
    }

    [Fact]
    public void CollectionsAreTheObjectsThatLinkToEverySelectedInquiryObject()
    {
        RalvaVanDB db = KB.Session();
        KeyString alpha = db.GetKeyString(KB.Unique("alpha"));
        KeyString beta = db.GetKeyString(KB.Unique("beta"));
        WebPage page = new WebPage(KB.Unique("http://example.com/c/"), "Page");
        WebPage other = new WebPage(KB.Unique("http://example.com/o/"), "Other");
        // Both collections link to alpha, and only the first also links to beta, so the selection
        // decides which of them appear.
        string both = KB.Collection(alpha.GlobalID, beta.GlobalID, page.GlobalID);
        string onlyAlpha = KB.Collection(alpha.GlobalID, other.GlobalID);

        db.AddToInquiry(alpha.GlobalID, alpha.Value);
        // With only alpha selected, every collection linking to alpha qualifies, listed in the
        // order they were made.
        Assert.Equal("(" + both + "," + onlyAlpha + ")", db.GetCollectionGlobalIDs(CollectionTableFilter.All));

        db.AddToInquiry(beta.GlobalID, beta.Value);
        // A second selected object narrows the result to collections that link to both of them.
        Assert.Equal("(" + both + ")", db.GetCollectionGlobalIDs(CollectionTableFilter.All));
        Assert.Equal(1, db.CountCollections(CollectionTableFilter.All));
        // InquiryIDs lists the selected objects in the order they were added.
        Assert.Equal("(" + alpha.GlobalID + "," + beta.GlobalID + ")", db.InquiryIDs);
        // The indexer counts the inquiry rows that pass the filter.
        Assert.Equal(2, db[InquiryTableFilter.Selected]);
        // the collection's rows leave out the inquiry's key strings
        Assert.Equal(new[] { both, page.GlobalID }, Column(db.GetCollectionTable(), "ToGlobalID"));
        // The typed lists keep only the collection objects of that type, as LocalIDs here and as
        // GlobalIDs on the next line.
        Assert.Equal("(" + page.LocalID + ")", db.GetCollectionObjectLocalIDs(WebPage.Type, CollectionTableFilter.All));
        Assert.Equal("(" + page.GlobalID + ")", db.GetCollectionObjectGlobalIDs(WebPage.Type, CollectionTableFilter.All));
        // The key strings linked by the shown collection come back both as a table and as an ID
        // list.
        Assert.Equal(new[] { alpha.GlobalID, beta.GlobalID }, Column(db.GetCollectionKeyStringTable(), "GlobalID"));
        Assert.Equal("(" + alpha.GlobalID + "," + beta.GlobalID + ")", db.getCollectionKeyString_GlobalIDFullList());

        // an unselected object does not narrow the collections
        db.EnableInquiryItem(beta.GlobalID, "false");
        // After beta is unselected, only alpha constrains the result, so both collections qualify
        // again.
        Assert.Equal(2, db.CountCollections(CollectionTableFilter.All));
        // GetInquiryIDs lists only the selected objects, while the All filter and the per-type
        // count still include beta.
        Assert.Equal("(" + alpha.GlobalID + ")", db.GetInquiryIDs());
        Assert.Equal(2, db[InquiryTableFilter.All]);
        Assert.Equal(2, db.CountInquiryObject(KeyString.Type));
        // Unselected counts the row that EnableInquiryItem switched off with the text "false".
        Assert.Equal(1, db[InquiryTableFilter.Unselected]);
    }

    [Fact]
    public void TheSelectionKeepsOnlyCollectionsThatAreStillThere()
    {
        RalvaVanDB db = KB.Session();
        KeyString alpha = db.GetKeyString(KB.Unique("alpha"));
        KeyString beta = db.GetKeyString(KB.Unique("beta"));
        string both = KB.Collection(alpha.GlobalID, beta.GlobalID);
        string onlyAlpha = KB.Collection(alpha.GlobalID);
        db.AddToInquiry(alpha.GlobalID, alpha.Value);

        // The selection is set by hand to a collection that links to alpha only.
        db.SelectedCollectionIDs = "(" + onlyAlpha + ")";
        Assert.Equal("(" + onlyAlpha + ")", db.GetCollectionGlobalIDs(CollectionTableFilter.Selected));
        Assert.Equal(1, db.CountCollections(CollectionTableFilter.Selected));

        db.AddToInquiry(beta.GlobalID, beta.Value);
        // Adding beta removes that collection from the result, so the selection drops it and
        // becomes the empty list.
        Assert.Equal("(NULL)", db.SelectedCollectionIDs);
        Assert.Equal(0, db.CountCollections(CollectionTableFilter.Selected));
    }

    [Fact]
    public void WithoutAnInquiryTheMostRecentCollectionsAreShown()
    {
        RalvaVanDB db = KB.Session();
        KeyString alpha = db.GetKeyString(KB.Unique("alpha"));
        string recent = KB.Collection(alpha.GlobalID);
        // Beta goes into the inquiry so the next call can be seen to empty it.
        db.AddToInquiry(db.GetKeyString(KB.Unique("beta")).GlobalID, "beta");

        // Asking for the most recent collections clears the inquiry, as the zero count below
        // shows.
        db.GetMostRecentCollectionTable();

        Assert.Equal(0, db[InquiryTableFilter.All]);
        // Other collections can appear in the list too, so the test only checks that the new one
        // is among them.
        Assert.Contains(recent, new StringListView(db.GetCollectionGlobalIDs(CollectionTableFilter.All)).Items);
        db.RefreshCollectionTable();
        // With the inquiry still empty, a refresh keeps showing the recent collections.
        Assert.Contains(recent, new StringListView(db.GetCollectionGlobalIDs(CollectionTableFilter.All)).Items);
    }

    [Fact]
    public void RenamingInTheInquiryRenamesAPageAndSwapsAKeyString()
    {
        RalvaVanDB db = KB.Session();
        WebPage page = new WebPage(KB.Unique("http://example.com/r/"), "Old title");
        KeyString alpha = db.GetKeyString(KB.Unique("alpha"));
        db.AddToInquiry(page);
        db.AddToInquiry(alpha.GlobalID, alpha.Value);

        // Renaming a page writes the new title to the page itself, as read back by its LocalID,
        // and to its inquiry row.
        db.RenameObjectInInquiry(page.GlobalID, "New title");
        // A key string is not edited in place: the new text gets its own key string, which takes
        // the old one's place in the inquiry.
        db.RenameObjectInInquiry(alpha.GlobalID, alpha.Value + " two");

        Assert.Equal("New title", new WebPage(page.LocalID).Description);
        Assert.Equal("New title", db.GetInquiryTable().Select("GlobalID=" + page.GlobalID)[0]["Value"]);
        string renamed = db.GetKeyString(alpha.Value + " two").GlobalID;
        Assert.Equal("(" + page.GlobalID + "," + renamed + ")", db.InquiryIDs);
    }

    [Fact]
    public void NewKeyStringsJoinTheInquiryOrTakeAnObjectsPlace()
    {
        RalvaVanDB db = KB.Session();
        KeyString alpha = db.GetKeyString(KB.Unique("alpha"));
        string beta = KB.Unique("beta");
        string gamma = KB.Unique("gamma");
        db.AddToInquiry(alpha.GlobalID, alpha.Value);

        // With only text, the new key string joins the inquiry.
        db.NewKeyString(beta);
        // With an object's GlobalID, alpha leaves the inquiry and the key string for gamma is
        // added after beta, not in alpha's place.
        db.NewKeyString(alpha.GlobalID, gamma);

        Assert.Equal("(" + db.GetKeyString(beta).GlobalID + "," + db.GetKeyString(gamma).GlobalID + ")", db.InquiryIDs);
        Assert.Equal(gamma, db.GetInquiryView(InquiryTableFilter.All)[1]["Value"]);
    }

    [Fact]
    public void RemovingTakesAnObjectOutAndDeletingErasesItFromTheDatabase()
    {
        RalvaVanDB db = KB.Session();
        KeyString alpha = db.GetKeyString(KB.Unique("alpha"));
        KeyString beta = db.GetKeyString(KB.Unique("beta"));
        string collection = KB.Collection(alpha.GlobalID, beta.GlobalID);
        db.AddToInquiry(alpha.GlobalID, alpha.Value);
        db.AddToInquiry(beta.GlobalID, beta.Value);

        // Subtracting takes beta out of the inquiry only, and the last assert shows it still
        // exists.
        db.SubstractFromInquiry(beta.GlobalID, beta.Value);
        Assert.Equal("(" + alpha.GlobalID + ")", db.InquiryIDs);
        // Deleting takes alpha out of the inquiry and also removes its GlobalID and KeyString
        // rows.
        db.DeleteObjectFromInquiry(alpha.GlobalID);

        Assert.Equal("(NULL)", db.InquiryIDs);
        Assert.Equal(0, KB.Scalar("SELECT COUNT(*) FROM GlobalID WHERE GlobalID=" + alpha.GlobalID));
        Assert.Equal(0, KB.Scalar("SELECT COUNT(*) FROM KeyString WHERE GlobalID=" + alpha.GlobalID));
        // Apart from any link to itself, the collection keeps one link, to beta, so the link to
        // alpha went with it.
        Assert.Equal(1, KB.Scalar("SELECT COUNT(*) FROM Network WHERE FromGlobalID=" + collection + " AND ToGlobalID<>" + collection));
        Assert.Equal(beta.Value, db.GetKeyString(beta.Value).Value);
    }

    [Fact]
    public void NewObjectsAreFiledInTheSelectedCollectionsWhichAreStamped()
    {
        RalvaVanDB db = KB.Session();
        KeyString alpha = db.GetKeyString(KB.Unique("alpha"));
        WebPage page = new WebPage(KB.Unique("http://example.com/n/"), "New");
        WebPage second = new WebPage(KB.Unique("http://example.com/s/"), "Second");
        // Both collections link to alpha, but only the first becomes the selection, so filing must
        // ignore the other.
        string selected = KB.Collection(alpha.GlobalID);
        string other = KB.Collection(alpha.GlobalID);
        // Clearing LastAccess lets the test show that filing stamps both the inquiry key string
        // and the selected collection.
        KB.Scalar("UPDATE GlobalID SET LastAccess=NULL WHERE GlobalID IN (" + alpha.GlobalID + "," + selected + ")");
        db.AddToInquiry(alpha.GlobalID, alpha.Value);
        db.SelectedCollectionIDs = "(" + selected + ")";

        db.NewObjects(new StringList("(" + page.GlobalID + ")"));
        // Filing the same page twice leaves one link, as the count of two for two pages shows.
        db.NewObjects(new StringList("(" + page.GlobalID + ")"));
        // NewObject files the page like NewObjects and also adds it to the inquiry, which
        // NewObjects does not do.
        db.NewObject(second.GlobalID, second.LocalID, WebPage.Type, second.Description);

        Assert.Equal(2, KB.Scalar("SELECT COUNT(*) FROM Network WHERE FromGlobalID=" + selected + " AND ToGlobalID IN (" + page.GlobalID + "," + second.GlobalID + ")"));
        Assert.Equal(0, KB.Scalar("SELECT COUNT(*) FROM Network WHERE FromGlobalID=" + other + " AND ToGlobalID=" + page.GlobalID));
        Assert.Equal(0, KB.Scalar("SELECT COUNT(*) FROM GlobalID WHERE LastAccess IS NULL AND GlobalID IN (" + alpha.GlobalID + "," + selected + ")"));
        Assert.Equal("(" + alpha.GlobalID + "," + second.GlobalID + ")", db.InquiryIDs);
        // Now that the inquiry holds alpha and second, only the collection that got second still
        // qualifies.
        Assert.Equal("(" + selected + ")", db.GetCollectionGlobalIDs(CollectionTableFilter.All));
        // The stamp makes alpha the most recently used key string, and a limit of zero returns no
        // rows.
        Assert.Equal(alpha.GlobalID, db.GetMostRecentKeyStrings(50).Rows[0]["GlobalID"].ToString());
        Assert.Empty(db.GetMostRecentKeyStrings(0).Rows);
    }

    [Fact]
    public void PastingAddsTheSelectedObjectsOfTheUsersPasteBuffer()
    {
        RalvaVanDB db = KB.Session();
        WebPage page = new WebPage(KB.Unique("http://example.com/p/"), "Pasted");
        // Emptying PasteBuffer makes the page added on the next line the only object that can be
        // pasted.
        KB.Scalar("DELETE FROM PasteBuffer");
        new Pocket().AddObject(page.GlobalID, page.LocalID, WebPage.Type, page.Description);

        db.PasteIntoInquiry();

        Assert.Equal("(" + page.GlobalID + ")", db.InquiryIDs);
        Assert.Equal("Pasted", db.GetInquiryTable().Rows[0]["Value"]);
    }

    [Fact]
    public void ObjectsAddedByGlobalIDAreReadFromTheDatabase()
    {
        RalvaVanDB db = KB.Session();
        WebPage page = new WebPage(KB.Unique("http://example.com/g/"), "By ID");
        KeyString alpha = db.GetKeyString(KB.Unique("alpha"));

        // Objects given by GlobalID get their LocalID, description and type from the database, and
        // false adds them unselected, so InquiryIDs stays empty.
        db.AddToInquiry(new StringList("(" + page.GlobalID + "," + alpha.GlobalID + ")"), false);

        DataTable dt = db.GetInquiryTable();
        // A key string has no LocalID, so its cell reads as empty.
        Assert.Equal(new[] { page.LocalID, "" }, Column(dt, "LocalID"));
        Assert.Equal(new[] { "By ID", alpha.Value }, Column(dt, "Value"));
        Assert.Equal(new[] { WebPage.Type, KeyString.Type }, Column(dt, "ObjectType"));
        Assert.Equal("(NULL)", db.InquiryIDs);
        // an object already there is updated, not listed twice
        db.AddToInquiry(page);
        // The row count stays at two, and the page is now selected.
        Assert.Equal(2, db[InquiryTableFilter.All]);
        Assert.Equal("(" + page.GlobalID + ")", db.InquiryIDs);
    }

    [Fact]
    public void TheContextXmlHoldsTheTopicsAndPagesOfEachSelectedCollection()
    {
        RalvaVanDB db = KB.Session();
        KeyString alpha = db.GetKeyString(KB.Unique("alpha"));
        KeyString beta = db.GetKeyString(KB.Unique("beta"));
        WebPage page = new WebPage(KB.Unique("http://example.com/x/"), "Context page");
        string collection = KB.Collection(alpha.GlobalID, beta.GlobalID, page.GlobalID);
        // With nothing selected the XML is an empty Contexts element, its FROM attribute prefixed
        // with "FROM " and its DATE in the current culture's short date format.
        Assert.Equal("<Contexts FROM=\"FROM Kay\" DATE=\"" + DateTime.Now.ToString("d") + "\"></Contexts>", db.GetContextXML("Kay"));
        db.AddToInquiry(alpha.GlobalID, alpha.Value);
        db.SelectedCollectionIDs = "(" + collection + ")";

        System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
        xml.LoadXml(db.GetContextXML("Kay"));

        Assert.Equal(1, xml.SelectNodes("/Contexts/CONTEXT").Count);
        // There is one TOPIC for each key string the collection links to, sorted here because
        // their order is not asserted.
        Assert.Equal(alpha.Value + "," + beta.Value, Texts(xml, "/Contexts/CONTEXT/TOPIC", true));
        // CONTENT holds the page's type, location and description, then one element with no text,
        // which gives the trailing comma.
        Assert.Equal(WebPage.Type + "," + page.Location + ",Context page,", Texts(xml, "/Contexts/CONTEXT/CONTENT/*", false));
    }

    /// <summary>
    /// Joins the inner text of every node at the path with commas, after an ordinal sort if asked,
    /// so an empty match gives an empty string.
    /// </summary>
    static string Texts(System.Xml.XmlDocument xml, string path, bool sort)
    {
        System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
        foreach (System.Xml.XmlNode node in xml.SelectNodes(path))
            texts.Add(node.InnerText);
        if (sort)
            texts.Sort(string.CompareOrdinal);
        return string.Join(",", texts.ToArray());
    }

    /// <summary>
    /// Reads one column as strings in row order, so a null database value reads as an empty string.
    /// </summary>
    internal static string[] Column(DataTable dt, string column)
    {
        string[] values = new string[dt.Rows.Count];
        for (int i = 0; i < values.Length; i++)
            values[i] = dt.Rows[i][column].ToString();
        return values;
    }
}

/// <summary>
/// The items of an IN list.
/// </summary>
class StringListView
{
    public string[] Items;

    /// <summary>
    /// StringList reads the parenthesised list, and its entries are copied in order so xUnit can
    /// test membership in the array.
    /// </summary>
    public StringListView(string list)
    {
        StringList sl = new StringList(list);
        Items = new string[sl.Count];
        for (int i = 0; i < sl.Count; i++)
            Items[i] = sl[i];
    }
}
