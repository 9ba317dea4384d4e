using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using DocumentPreview;
using WebThumbnailLib;
using Xunit;

/// <summary>
/// WebThumbnailManager under Mono: its WebBrowser has no engine, so a page that is not cached
/// never loads and its worker only waits out its 5 s. The manager takes a file by a drive path
/// (one holding ":\"); here a folder named "C:" gives one.
/// </summary>
public class WebThumbnailTests
{
    [Fact]
    public void ACachedPageEndsAtOnceWithAllItsEvents()
    {
        WebThumbnailManager manager = new WebThumbnailManager();
        Recorder events = new Recorder(manager);
        string url = "http://localhost/" + Guid.NewGuid().ToString("N");
        string thumbnail = WebThumbnailManager.GetOutputFilePath(url);
        Assert.EndsWith(".jpg", thumbnail);
        File.WriteAllBytes(thumbnail, new byte[] { 1 });

        manager.Add(url);

        Assert.True(events.Completed.WaitOne(5000));
        Assert.Equal(new[] { url }, events.Started);
        Assert.Equal(new[] { url + " " + thumbnail }, events.Ended);
        Assert.Equal(1, manager.FinishedRequests);
    }

    [Fact]
    public void AnOfficeFileEndsWithItsPreview()
    {
        WebThumbnailManager manager = new WebThumbnailManager();
        Recorder events = new Recorder(manager);
        string doc = DrivePath("minutes.doc", "text");

        manager.Add(doc);

        Assert.True(events.Completed.WaitOne(5000));
        string page = WebThumbnailManager.GetOutputFilePath(doc);
        Assert.Equal(DocumentToImage.GetFutureOutputFilePath(doc), page);
        Assert.Equal(new[] { doc + " " + page }, events.Ended);
        Assert.True(File.Exists(page));
    }

    [Fact]
    public void AddSkipsAnEmptyOutputDirAndAnUnsupportedFile()
    {
        WebThumbnailManager manager = new WebThumbnailManager();
        Recorder events = new Recorder(manager);
        string doc = DrivePath("minutes.doc", "text");
        string outputDir = manager.OutputDir;
        manager.OutputDir = "";
        manager.Add(doc);
        Thread.Sleep(500);
        Assert.Equal(0, manager.FinishedRequests);

        manager.OutputDir = outputDir;
        manager.Add(DrivePath("notes.txt", "text"));
        manager.Add(doc);

        // RequestsCompleted comes only when no slot is left, so the text file took none.
        Assert.True(events.Completed.WaitOne(5000));
        Assert.Equal(1, manager.FinishedRequests);
    }

    [Fact]
    public void ARunningRequestIsNotAddedTwiceAndADeadOneIsOnlyCleared()
    {
        WebThumbnailManager manager = new WebThumbnailManager();
        Recorder events = new Recorder(manager);
        string url = "http://localhost/" + Guid.NewGuid().ToString("N");
        manager.Add(url);
        Assert.True(Until(delegate { return events.Started.Count == 1; }));
        manager.Add(url.ToUpper());
        Thread.Sleep(500);
        Assert.Single(events.Started);
        manager.StopThread();
        manager.Add(url);
        Assert.True(Until(delegate { return events.Started.Count == 2; }));
        manager.StopThread();

        // The worker finds no file and ends without a request end, so its slot stays behind.
        string doc = DrivePath("late.doc", null);
        manager.Add(doc);
        Thread.Sleep(500);
        File.WriteAllText(doc, "text");
        manager.Add(doc);
        Thread.Sleep(500);
        Assert.Equal(0, manager.FinishedRequests);
        manager.Add(doc);
        Assert.True(Until(delegate { return manager.FinishedRequests == 1; }));
    }

    [Fact]
    public void PastElevenSlotsARequestWaitsInTheBacklogForTheCleanup()
    {
        WebThumbnailManager manager = new WebThumbnailManager();
        Recorder events = new Recorder(manager);
        for (int i = 0; i < 10; i++)
        {
            manager.Add(DrivePath("missing.doc", null));
        }
        string first = DrivePath("first.doc", "text");
        manager.Add(first);
        Assert.True(Until(delegate { return manager.FinishedRequests == 1; }));
        manager.Add(DrivePath("missing.doc", null));
        string second = DrivePath("second.doc", "text");
        manager.Add(second);
        Thread.Sleep(500);
        Assert.Equal(1, manager.FinishedRequests);

        // The cleanup timer runs 60 s after the start; bring it forward.
        Field<System.Timers.Timer>(manager, "thread_cleanupTimer").Interval = 100;

        Assert.True(Until(delegate { return manager.FinishedRequests == 2; }));
        Assert.Equal(second + " " + DocumentToImage.GetFutureOutputFilePath(second), events.Ended[1]);
    }

    [Fact]
    public void ARequestQueuedAfterTheCleanupHasRunIsStillMade()
    {
        WebThumbnailManager manager = new WebThumbnailManager();
        Recorder events = new Recorder(manager);
        System.Timers.Timer timer = Field<System.Timers.Timer>(manager, "thread_cleanupTimer");
        for (int i = 0; i < 11; i++)
        {
            manager.Add("http://localhost/" + Guid.NewGuid().ToString("N"));
        }
        List<Thread> pages = new List<Thread>();
        foreach (Thread_TimeLog page in Field<Hashtable>(manager, "threadTable").Values)
        {
            pages.Add(page.thread);
        }
        // The pages wait out their 5 s one by one, so the cleanup finds every slot taken.
        timer.Interval = 100;
        Assert.True(Until(delegate { return !timer.Enabled; }));
        string doc = DrivePath("queued.doc", "text");

        manager.Add(doc);
        manager.StopThread();

        Assert.True(Until(delegate { return manager.FinishedRequests == 1; }));
        Assert.Equal(new[] { doc + " " + DocumentToImage.GetFutureOutputFilePath(doc) }, events.Ended);

        // The queued request's Add cleared the stop signal, so the other pages would each wait out
        // their 5 s while later tests run; stop them again and wait for them.
        Field<ManualResetEvent>(manager, "stopThread").Set();
        foreach (Thread page in pages)
        {
            Assert.True(page.Join(5000));
        }
    }

    /// <summary>
    /// A path "folder/C:\name" in a fresh folder, its file written unless text is null.
    /// </summary>
    static string DrivePath(string name, string text)
    {
        string path = Path.Combine(TestPaths.NewFolder(), "C:") + "\\" + name;
        Directory.CreateDirectory(Path.GetDirectoryName(path.Replace('\\', '/')));
        if (text != null)
        {
            File.WriteAllText(path, text);
        }
        return path;
    }

    static T Field<T>(WebThumbnailManager manager, string name)
    {
        return (T)typeof(WebThumbnailManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
    }

    static bool Until(Func<bool> done)
    {
        DateTime end = DateTime.Now.AddSeconds(5);
        while (!done() && DateTime.Now < end)
        {
            Thread.Sleep(50);
        }
        return done();
    }

    class Recorder
    {
        public List<string> Started = new List<string>();
        public List<string> Ended = new List<string>();
        public ManualResetEvent Completed = new ManualResetEvent(false);

        public Recorder(WebThumbnailManager manager)
        {
            manager.RequestStarted += delegate(object sender, WebThumbnailEventArgs e) { lock (this) Started.Add(e.Url); };
            manager.RequestEnded += delegate(object sender, WebThumbnailEventArgs e) { lock (this) Ended.Add(e.Url + " " + e.Thumbnail); };
            manager.RequestsCompleted += delegate { Completed.Set(); };
        }
    }
}
