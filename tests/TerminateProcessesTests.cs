/*
 * Runs the TerminateProcesses program on a SQL Server data folder made under the root of the temp
 * path, after creating accounts through the engine. Files named pcsec plus a registered account ID
 * are kept, along with the other kept names. Any other pcsec file is renamed with _old into a
 * folder whose name starts with "RALVAVAN Saved-" and is reported in a message box that
 * Dialogs.CloseAll collects. An install also makes the saved-files folders, while the uninstall
 * argument skips them. Dispose deletes the whole tree after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using FenneTro;
using Xunit;

/// <summary>
/// TerminateProcesses (014) on a SQL Server folder tree made here: Mono's ProgramFiles is "", so
/// ProgramFiles\Microsoft SQL Server lies at /Microsoft SQL Server. The account IDs come from the
/// SQL Server stand-in through the listing stand-in (see README).
/// </summary>
public class TerminateProcessesTests : IDisposable
{
    static readonly string SqlFolder = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "Microsoft SQL Server");

    public void Dispose()
    {
        Directory.Delete(SqlFolder, true);
    }

    [Fact]
    public void TheInstallKeepsTheFilesOfRegisteredAccountsAndRenamesTheOthers()
    {
        Listing.Ensure();
        IDbEngine engine = FenneTroTests.Engine();
        long both = engine.CreateUser(FenneTroTests.NewEmail(), "Kim", "Kept", Utils.MD5Hash2("pw"));
        // This second account gets a data file but no log file, and it is the only one named in
        // the "does not have" message.
        long dataOnly = engine.CreateUser(FenneTroTests.NewEmail(), "Lu", "Half", Utils.MD5Hash2("pw"));
        // MSSQL.1 is the SQL 2005 (Local) data folder; the others count as SQL 2000 (BuiltIn).
        string data = Directory.CreateDirectory(Path.Combine(SqlFolder, "MSSQL.1", "MSSQL", "Data")).FullName;
        string[] kept = { "pcsecretary.mdf", "pcsec" + both + ".mdf", "PCSEC" + both + "_log.LDF", "pcsec" + dataOnly + ".mdf", "model.mdf" };
        foreach (string name in kept)
            File.WriteAllText(Path.Combine(data, name), name);
        // ID zero belongs to no account, so this file is renamed and reported.
        File.WriteAllText(Path.Combine(data, "pcsec0.mdf"), "user 0 is no account");
        // The extra x after the ID stops the name from matching the account, so this log is
        // renamed too.
        File.WriteAllText(Path.Combine(data, "pcsec" + both + "x_log.ldf"), "no account");
        string saved = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Ralvavan Saved Files");

        List<string> boxes = Dialogs.CloseAll(() => Run());

        foreach (string name in kept)
            Assert.True(File.Exists(Path.Combine(data, name)), name);
        // Only the two unmatched files are renamed, each keeping its extension after the _old
        // suffix.
        Assert.Equal(new[] { "pcsec0_old.mdf", "pcsec" + both + "x_log_old.ldf" }, Renamed(data));
        Assert.Equal(2, boxes.FindAll(b => b.StartsWith("Unregistered RALVAVAN database file found: An old RALVAVAN database")).Count);
        Assert.Contains(boxes, b => b.Contains("pcsec0.mdf\" is found but it is not registered"));
        Assert.Contains(boxes, b => b.Contains("account ID=" + dataOnly + " does not have"));
        Assert.DoesNotContain(boxes, b => b.Contains("account ID=" + both + " does not have"));
        foreach (string folder in new[] { "Personal Settings", "SQL backup", "Notes" })
            Assert.True(Directory.Exists(Path.Combine(saved, folder)), folder);
        // Only the listed folders are made under the saved-files folder, and none for Emails.
        Assert.False(Directory.Exists(Path.Combine(saved, "Emails")));

        // Uninstall makes no folders, but still renames.
        Directory.Delete(Path.Combine(saved, "SQL backup"));
        // A file with no number after the prefix is still treated as unregistered when
        // uninstalling.
        File.WriteAllText(Path.Combine(data, "pcsecgone.mdf"), "no account");
        boxes = Dialogs.CloseAll(() => Run("uninstall"));
        Assert.False(Directory.Exists(Path.Combine(saved, "SQL backup")));
        Assert.Contains("pcsecgone_old.mdf", Renamed(data));
        Assert.True(File.Exists(Path.Combine(data, "pcsec" + both + ".mdf")));
    }

    static void Run(params string[] args)
    {
        // The program's entry point is invoked with the arguments as its only parameter.
        Assembly.Load("TerminateProcesses").EntryPoint.Invoke(null, new object[] { args });
    }

    static List<string> Renamed(string data)
    {
        List<string> names = new List<string>();
        foreach (string file in Directory.GetFiles(data, "*_old.*", SearchOption.AllDirectories))
        {
            // Every renamed file must sit in a "RALVAVAN Saved-" folder, and the names are sorted
            // so the comparison does not depend on search order.
            Assert.StartsWith("RALVAVAN Saved-", Path.GetFileName(Path.GetDirectoryName(file)));
            names.Add(Path.GetFileName(file));
        }
        names.Sort();
        return names;
    }
}
