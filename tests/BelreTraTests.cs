/*
 * Drives the BelreTra notebook form and its program entry point directly, reaching a private event
 * handler by reflection and Main through the assembly's entry point. Each test builds its own
 * Form1, and tests that move the note location put it back with the parameterless setNoteLocation
 * so later tests see the default folder from UserSetting again. Dialogs.CloseAll wraps calls that
 * may show a message box, and its list of strings is searched for the expected texts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using BelreTra;
using ElvaLio;
using Ralvavan.Config;
using Xunit;

public class BelreTraTests
{
    [Fact]
    public void ANoteIsSavedAndReadBackInTheNoteFolder()
    {
        Form1 notebook = new Form1();

        notebook.SaveNote("note1.htm", "<p>Hello</p>");

        // A new Form1 starts at the user setting's note folder, which is where SaveNote writes.
        Assert.Equal(UserSetting.UserSetting.noteFolderPath, notebook.readNoteLocation());
        Assert.True(File.Exists(UserSetting.UserSetting.noteFolderPath + "note1.htm"));
        Assert.Equal("<p>Hello</p>", notebook.ReadNote("note1.htm"));
        // A name with no file reads back as an empty string rather than throwing.
        Assert.Equal("", notebook.ReadNote("missing.htm"));
    }

    [Fact]
    public void TheNoteLocationTakesAFolderButNoWebAddress()
    {
        Form1 notebook = new Form1();
        string folder = TestPaths.NewFolder() + Path.DirectorySeparatorChar;

        // A web address and an empty string are both refused, and the location stays the default
        // folder, as the next assertion checks.
        Assert.False(notebook.setNoteLocation("http://server/notes/"));
        Assert.False(notebook.setNoteLocation(""));
        Assert.Equal(UserSetting.UserSetting.noteFolderPath, notebook.readNoteLocation());
        Assert.True(notebook.setNoteLocation(folder));
        Assert.Equal(folder, notebook.readNoteLocation());
        notebook.SaveNote("n.htm", "x");
        Assert.True(File.Exists(folder + "n.htm"));

        // A relative folder is accepted when set, but saving into it shows a box saying it is not
        // a valid folder, so that check happens at save time.
        Assert.True(notebook.setNoteLocation("relative" + Path.DirectorySeparatorChar));
        var boxes = Dialogs.CloseAll(() => notebook.SaveNote("n.htm", "x"));
        Assert.Contains(boxes, t => t.Contains("is not a valid folder"));
        // Restores the default note folder so later tests that rely on noteFolderPath are not
        // affected.
        notebook.setNoteLocation();
    }

    [Fact]
    public void ANoteNameCannotLeadOutOfTheNoteFolder()
    {
        Form1 notebook = new Form1();
        string parent = TestPaths.NewFolder();
        // From the Notes folder, a leading ".." points at the parent, where letter.txt sits;
        // neither saving nor reading may reach it.
        string up = ".." + Path.DirectorySeparatorChar;
        File.WriteAllText(Path.Combine(parent, "letter.txt"), "private");
        Assert.True(notebook.setNoteLocation(Path.Combine(parent, "Notes") + Path.DirectorySeparatorChar));

        notebook.SaveNote(up + "n.htm", "x");

        Assert.False(File.Exists(Path.Combine(parent, "n.htm")));
        Assert.Equal("", notebook.ReadNote(up + "letter.txt"));
        notebook.setNoteLocation();
    }

    [Fact]
    public void APageWithoutTheNoteListFrameCompletesWithoutAnError()
    {
        Form1 notebook = new Form1();
        // The handler is private, so reflection is the way in; about:blank plays a page that has
        // no note-list frame, and the test passes as long as Invoke throws nothing.
        MethodInfo completed = typeof(Form1).GetMethod("webBrowser1_DocumentCompleted", BindingFlags.NonPublic | BindingFlags.Instance);

        completed.Invoke(notebook, new object[] { notebook, new System.Windows.Forms.WebBrowserDocumentCompletedEventArgs(new Uri("about:blank")) });
    }

    [Fact]
    public void OpenObjectFailsWithTheHiddenKey()
    {
        Form1 notebook = new Form1();

        // Three base64-encoded bytes are not a valid key; a plain Exception with the message
        // "invalid key" is expected.
        Exception e = Assert.Throws<Exception>(() => notebook.OpenObject(Convert.ToBase64String(new byte[] { 1, 2, 3 }), 1));

        Assert.Equal("invalid key", e.Message);
    }

    [Fact]
    public void TheNotebookHidesOnCloseAndCapturesItself()
    {
        Form1 notebook = new Form1();
        notebook.Show();
        string folder = Directory.CreateDirectory(UserSetting.UserSetting.noteFolderPath).FullName;
        // Counting existing captures first means the assertion needs exactly one new file,
        // whatever earlier runs left in the folder.
        int captures = Directory.GetFiles(folder, "Capture *.png").Length;

        notebook.ScreenCapture();
        // Closing is expected to hide the form rather than dispose it, as the last two assertions
        // check.
        notebook.Close();

        Assert.Equal(captures + 1, Directory.GetFiles(folder, "Capture *.png").Length);
        Assert.False(notebook.Visible);
        Assert.False(notebook.IsDisposed);
    }

    [Fact]
    public void BelreTraSendsTheNotePageToARunningLorreLix()
    {
        Remoting.EnsureLorreLix();
        // The expected note URL is this base plus notes.aspx and the command-line argument.
        Registry2.SetValue(@"Software\Ralvavan\PCSecretary", "ServerLocation", "http://localhost:2499/");
        string loaded = null;
        int launched = 0;
        lorreLixRemotable.LoadNoteDelegate load = delegate(string url) { loaded = url; };
        lorreLixRemotable.LaunchNoteBook launch = delegate { launched++; };
        lorreLixRemotable.loadNote += load;
        lorreLixRemotable.launchNoteBook += launch;
        ManualResetEvent release = new ManualResetEvent(false), held = new ManualResetEvent(false);
        // This thread holds the named mutex until release is set, which BelreTra is expected to
        // read as lorreLix running; held ensures the mutex is owned before BelreTra runs. A mutex
        // belongs to the thread that owns it and must be released there, hence a separate thread
        // rather than the test's own.
        Thread lorreLix = new Thread(delegate()
        {
            using (Mutex running = new Mutex(true, "64884AA1-99E3-44b8-8F04-2B0C58E88D80"))
            {
                held.Set();
                release.WaitOne();
                running.ReleaseMutex();
            }
        });
        lorreLix.Start();
        held.WaitOne();
        try
        {
            List<string> boxes = null;
            // No box may appear when the note reaches the loadNote and launchNoteBook events.
            LorreLix.Remote(() => boxes = Dialogs.CloseAll(() => RunBelreTra("noteid=42")));
            Assert.Empty(boxes);
        }
        finally
        {
            // Release must come before Join, or Join would wait forever; the handlers are removed
            // so other runs' events are not counted.
            release.Set();
            lorreLix.Join();
            lorreLixRemotable.loadNote -= load;
            lorreLixRemotable.launchNoteBook -= launch;
        }

        Assert.Equal("http://localhost:2499/notes.aspx?noteid=42", loaded);
        Assert.Equal(1, launched);
        // With the mutex released, the same call only shows a box asking to launch RALVAVAN.
        Assert.Equal(new[] { ": Please launch RALVAVAN then try again." }, Dialogs.CloseAll(() => RunBelreTra("noteid=42")).ToArray());
        Registry2.SetValue(@"Software\Ralvavan\PCSecretary", "ServerLocation", "");
        // An empty server location gives a box asking to select a server.
        Assert.Contains("Please select a server", Dialogs.CloseAll(() => RunBelreTra("noteid=42"))[0]);
    }

    /// <summary>
    /// Calls BelreTra's Main through reflection with one command-line argument, as a started
    /// program would receive it.
    /// </summary>
    static void RunBelreTra(string argument)
    {
        typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { new string[] { argument } });
    }
}
