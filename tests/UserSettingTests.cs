/*
 * Tests UserSetting's static server list, which is saved to RALVAVAN Servers.config under the
 * Personal folder and loaded back. addServer writes the list and the current server to the file,
 * and constructing a Settings reads the file back over whatever is in memory. Loading lower-cases
 * URLs, keeps the first of any duplicate, and skips entries that are not http or have no name.
 */
using System;
using System.IO;
using Ralvavan.SQL;
using Xunit;
using Settings = UserSetting.UserSetting;

public class UserSettingTests
{
    static readonly string ConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
        "Ralvavan Saved Files", "Personal Settings", "RALVAVAN Servers.config");

    [Fact]
    public void TheServerListIsSavedAndLoadedBack()
    {
        Settings.servers.Clear();
        Settings.servers_Type.Clear();
        Settings.servers.Add("http://localhost:2499/", "Local 2005");
        Settings.servers_Type.Add("http://localhost:2499/", sqlTypes.sql2005);
        Settings.CurrentServerName = "Local 2005";
        Settings.CurrentServerURL = "http://localhost:2499/";
        Settings.CurrentServerSQLType = sqlTypes.sql2005;
        Settings.autoPopupServerList = "true";
        // Adding a server also saves the file, including the values set before it.
        Settings.addServer("http://office/", "Office");

        Settings.servers.Clear();
        Settings.servers_Type.Clear();
        // These values are changed so the asserts below prove that the reload took them from the
        // file.
        Settings.CurrentServerSQLType = sqlTypes.ORACLE;
        Settings.autoPopupServerList = "false";
        new Settings();

        Assert.Equal(2, Settings.servers.Count);
        Assert.Equal("Office", Settings.servers["http://office/"]);
        Assert.Equal(sqlTypes.sql2005, Settings.servers_Type["http://localhost:2499/"]);
        Assert.Equal("http://localhost:2499/", Settings.CurrentServerURL);
        Assert.Equal(sqlTypes.sql2005, Settings.CurrentServerSQLType);
        Assert.Equal("true", Settings.autoPopupServerList);
        // A URL already in the list raises ArgumentException.
        Assert.Throws<ArgumentException>(() => Settings.addServer("http://office/", "Again"));
    }

    [Fact]
    public void LoadingSkipsDuplicateAndNonHttpServers()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
        File.WriteAllText(ConfigFile, "<?xml version=\"1.0\"?><ServerList autoPopupServerList=\"false\" CurrentServerName=\"[not selected]\" CurrentServerURL=\"\">" +
            "<Server Name=\"A\" URL=\"http://A/\" SQLType=\"sql2000\" /><Server Name=\"B\" URL=\"http://a/\" SQLType=\"sql2005\" />" +
            "<Server Name=\"C\" URL=\"ftp://c/\" /><Server Name=\"\" URL=\"http://d/\" /></ServerList>");
        Settings.servers_Type.Clear();

        Settings.loadSettingFromFile();

        Assert.Single(Settings.servers);
        Assert.Equal("A", Settings.servers["http://a/"]);
        Assert.Equal(sqlTypes.sql2000, Settings.servers_Type["http://a/"]);
        Assert.Equal("[not selected]", Settings.CurrentServerName);
        Assert.Equal(sqlTypes.ORACLE, Settings.CurrentServerSQLType);
    }
}
