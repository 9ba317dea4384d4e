/*
 * Tests static configuration helpers: a flash message window, per-engine registry settings,
 * lookups in RalvaVanConfig.xml, engine names and connection strings from the listing service, and
 * the sqlTypes names. Registry2 stores serverLocation and ConnectionString under the current
 * server type. Setting currentServerType first therefore chooses which engine's values the
 * following reads and writes use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ralvavan.Config;
using Ralvavan.SQL;
using RALVAVAN.Message;
using Xunit;

public class RalvavanTests
{
    [Fact]
    public void AFlashMessageIsShownThenHidden()
    {
        lorreLixMessages.showFlashMessage("Saved", 400, 80);

        // WaitFor polls until the window is visible with the text, and later until it is hidden.
        Assert.True(FlashMessages.WaitFor(true, "Saved"));
        Assert.Equal(0.8, FlashMessages.Window.Opacity, 2);
        Assert.True(FlashMessages.WaitFor(false, null));
    }

    [Fact]
    public void RegistryKeepsTheSettingsOfEachEngine()
    {
        Registry2.currentServerType = sqlTypes.sql2005;
        Registry2.serverLocation = "http://localhost:2499/";
        Registry2.ConnectionString = "cs2005";
        Registry2.currentServerType = sqlTypes.sql2000;
        Registry2.serverLocation = "http://server2000/";
        Registry2.ConnectionString = "cs2000";

        // Registry.serverLocation holds the last value written for any engine, so it is not
        // switched when the engine changes.
        Assert.Equal("http://server2000/", Registry.serverLocation);
        Assert.Equal(sqlTypes.sql2000, Registry2.currentServerType);
        Assert.Equal("cs2000", Registry2.ConnectionString);
        Registry2.currentServerType = sqlTypes.sql2005;
        // Switching back to sql2005 brings back the values written while it was current.
        Assert.Equal("http://localhost:2499/", Registry2.serverLocation);
        Assert.Equal("cs2005", Registry2.ConnectionString);
        Assert.Equal("http://server2000/", Registry.serverLocation);

        Registry2.currentServerType = sqlTypes.vistaDB;
        // vistaDB is stored as "none" and reads back as none.
        Assert.Equal("none", Registry.GetValue(@"Software\Ralvavan\PCSecretary", "CurrentServerType"));
        Assert.Equal(sqlTypes.none, Registry2.currentServerType);
        // A key or value that is missing reads as an empty string, not null.
        Assert.Equal("", Registry.GetValue(@"Software\Ralvavan\Nothing", "Here"));
    }

    [Fact]
    public void XmlGetValueReadsTheChildOfItsParentOnly()
    {
        string dir = TestPaths.NewFolder() + Path.DirectorySeparatorChar;
        File.WriteAllText(dir + "RalvaVanConfig.xml",
            "<Config><NoteObject><Type>5</Type></NoteObject><FileObject><TableName>FileTable</TableName></FileObject>" +
            "<Other><TableName>Wrong</TableName></Other></Config>");
        // The config file is read from the folder in Registry.clientLocation.
        Registry.clientLocation = dir;

        Assert.Equal("FileTable", XML.GetValue("FileObject", "TableName"));
        Assert.Equal("", XML.GetValue("NoteObject", "TableName"));
        Assert.Equal("", XML.GetValue("Missing", "Type"));
    }

    [Fact]
    public void NamesAndConnectionStringsComeFromTheListingService()
    {
        Listing.Ensure();

        Assert.Equal(new List<sqlTypes> { sqlTypes.sql2000, sqlTypes.sql2005 }, Names.InstalledList);
        Assert.Equal("pcsec", Names.getDatabasePrefix(sqlTypes.sql2005));
        Assert.Equal("", Names.getDatabasePrefix(sqlTypes.vistaDB));
        Assert.Equal(Listing.Sql2005, ConnectionString.getString(sqlTypes.sql2005));
        // The database name is swapped in each engine's own form, "database=" for sql2000 and
        // "catalog=" for sql2005.
        Assert.Equal(Listing.Sql2000.Replace("database=PCSECRETARY", "database=pcsec7"), ConnectionString.getString(sqlTypes.sql2000, "pcsec7"));
        Assert.Equal(Listing.Sql2005.Replace("Catalog=PCSECRETARY", "catalog=pcsec7"), ConnectionString.getString(sqlTypes.sql2005, "pcsec7"));
        Assert.Equal("", ConnectionString.getString(sqlTypes.vistaDB, "pcsec7"));
    }

    [Fact]
    public void WithTheServiceFailingNoEngineIsListed()
    {
        // With the listing file gone the service fails, so no engine is listed and message n21 is
        // flashed.
        File.Delete(Listing.FilePath);
        try
        {
            Assert.Empty(Names.InstalledList);
            Assert.True(FlashMessages.WaitFor(true, lorreLixMessages.n21));
            Assert.Equal("", Names.getDatabasePrefix(sqlTypes.sql2005));
        }
        finally
        {
            // The file is restored even when an assert fails, so the tests that run after this one
            // still see the engines.
            Listing.Ensure();
        }
    }

    [Fact]
    public void TheTextOfEachEngineReadsBackAsThatEngine()
    {
        foreach (sqlTypes type in new[] { sqlTypes.none, sqlTypes.sql2000, sqlTypes.sql2005 })
        {
            Assert.Equal(type, Names.stringToSqlTypes(type.ToString()));
        }
        // VistaDB, Local and BuiltIn are names for other sqlTypes values, not separate engines.
        Assert.Equal("vistadb", sqlTypes.VistaDB.ToString().ToLower());
        Assert.Equal(sqlTypes.sql2005, sqlTypes.Local);
        Assert.Equal(sqlTypes.sql2000, sqlTypes.BuiltIn);
    }
}
