/*
 * Runs DocumentToImage.Convert on small text files named like Office documents and records,
 * through the static requestEnd event, the preview path reported for each source. Source writes
 * the file in a fresh folder and makes the preview folder; Ends subscribes a filtered handler
 * around an action and always unsubscribes afterwards. Each test checks both what Convert returns
 * and what requestEnd reports, and an unsupported file raises no event at all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using DocumentPreview;
using Xunit;

/// <summary>
/// DocumentToImage with the Office stand-in. Previews go where the code puts them: under
/// Mono's Personal folder ($HOME), one file per source path.
/// </summary>
public class DocumentPreviewTests
{
    [Fact]
    public void WordBecomesAPageThatIsReusedUntilTheFileChanges()
    {
        string doc = Source("minutes.doc", "first");
        string page = DocumentToImage.GetFutureOutputFilePath(doc);
        List<string> ends = Ends(doc, delegate
        {
            Assert.Equal(page, new DocumentToImage().Convert(doc));
            Assert.Contains("first", File.ReadAllText(page));
            File.WriteAllText(doc, "second");
            // A write time a minute in the past makes the source older than the preview, so the
            // preview is reused and still holds the first text.
            File.SetLastWriteTime(doc, DateTime.Now.AddMinutes(-1));
            Assert.Equal(page, new DocumentToImage().Convert(doc));
            Assert.Contains("first", File.ReadAllText(page));
            // A write time a minute ahead makes the source newer, forcing a fresh conversion with
            // the second text.
            File.SetLastWriteTime(doc, DateTime.Now.AddMinutes(1));
            Assert.Equal(page, new DocumentToImage().Convert(doc));
            Assert.Contains("second", File.ReadAllText(page));
        });
        Assert.Equal(new[] { page, page, page }, ends);
    }

    [Fact]
    public void A4To3SlideBecomesAGifOfItsShape()
    {
        string ppt = Source("slides.pptx", "slide");
        string gif = null;
        List<string> ends = Ends(ppt, delegate { gif = new DocumentToImage().Convert(ppt); });
        Assert.Equal(DocumentToImage.GetFutureOutputFilePath(ppt), gif);
        Assert.Equal(new[] { gif }, ends);
        using (FileStream stream = File.OpenRead(gif))
        using (Image image = Image.FromStream(stream))
        {
            // A 4:3 slide is expected to give a 400 by 300 image.
            Assert.Equal(new Size(400, 300), image.Size);
        }
    }

    [Fact]
    public void ExcelWritesItsPageButEndsEmptyWhenReleaseComObjectRefusesTheStandIn()
    {
        string xls = Source("sheet.xls", "a\tb");
        string page = DocumentToImage.GetFutureOutputFilePath(xls);
        List<string> ends = Ends(xls, delegate
        {
            // The first Excel conversion writes the page but returns and reports an empty string;
            // the second finds the page and returns its path.
            Assert.Equal("", new DocumentToImage().Convert(xls));
            Assert.Contains("a\tb", File.ReadAllText(page));
            Assert.Equal(page, new DocumentToImage().Convert(xls));
        });
        Assert.Equal(new[] { "", page }, ends);
    }

    [Fact]
    public void AnUnsupportedFileGivesNothingAndAnUnreadableOneEndsEmpty()
    {
        string txt = Source("notes.txt", "text");
        string missing = Path.Combine(Path.GetDirectoryName(txt), "missing.docx");
        // A .txt file raises no requestEnd, while a missing .docx reports an empty string and
        // leaves no preview behind.
        Assert.Empty(Ends(txt, delegate { Assert.Equal("", new DocumentToImage().Convert(txt)); }));
        Assert.Equal(new[] { "" }, Ends(missing, delegate { Assert.Equal("", new DocumentToImage().Convert(missing)); }));
        Assert.False(File.Exists(DocumentToImage.GetFutureOutputFilePath(missing)));
    }

    [Fact]
    public void PreviewPathsFollowTheLowerCasedPathAndTheKindOfFile()
    {
        string doc = Source("Letter.DOCX", "text");
        string page = DocumentToImage.GetFutureOutputFilePath(doc);
        // Preview paths do not depend on the letter case of the source path.
        Assert.Equal(page, DocumentToImage.GetFutureOutputFilePath(doc.ToLower()));
        Assert.EndsWith(".htm", page);
        Assert.EndsWith(".htm", DocumentToImage.GetFutureOutputFilePath("a.XLSX"));
        Assert.EndsWith(".gif", DocumentToImage.GetFutureOutputFilePath("a.ppt"));
        // Word and Excel extensions give .htm; every other one gets .gif, .txt included.
        Assert.EndsWith(".gif", DocumentToImage.GetFutureOutputFilePath("a.txt"));
        // GetOutputFilePath gives the path only once the preview file exists, and an empty string
        // before that.
        Assert.Equal("", DocumentToImage.GetOutputFilePath(doc));
        File.WriteAllText(page, "page");
        Assert.Equal(page, DocumentToImage.GetOutputFilePath(doc));
    }

    /// <summary>
    /// A source file in a fresh folder; the preview folder is made as the manager would make it.
    /// </summary>
    internal static string Source(string name, string text)
    {
        string path = Path.Combine(TestPaths.NewFolder(), name);
        File.WriteAllText(path, text);
        string preview = DocumentToImage.GetFutureOutputFilePath(path);
        // The preview folder is everything before the last backslash of the preview path.
        Directory.CreateDirectory(preview.Substring(0, preview.LastIndexOf('\\')));
        return path;
    }

    /// <summary>
    /// The previews that requestEnd reports for one file while the action runs.
    /// </summary>
    static List<string> Ends(string fileName, Action action)
    {
        List<string> ends = new List<string>();
        DocumentToImage.RequestEndHandler handler = delegate(string file, string thumbNail)
        {
            // Only events for this file are kept, since the event is static and shared by every
            // conversion.
            if (file == fileName)
            {
                ends.Add(thumbNail);
            }
        };
        DocumentToImage.requestEnd += handler;
        try
        {
            action();
        }
        finally
        {
            // Unsubscribes even when an assertion in the action fails, so the handler cannot
            // collect events in later tests.
            DocumentToImage.requestEnd -= handler;
        }
        return ends;
    }
}
