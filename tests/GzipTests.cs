/*
 * Exercises gZip's archive format through round trips and through archives built by hand. Each
 * test works in a fresh folder from TestPaths.NewFolder. WriteEntry writes entries in the layout
 * the size assertion confirms: a 32-byte field holding the name's length as UTF-8 decimal text,
 * then the name, another such field, then the content. That lets tests build truncated or hostile
 * archives without the zipper. Dialogs.CloseAll runs unzip, closes any message boxes it shows and
 * returns their texts.
 */
using System.IO;
using System.Text;
using System.Threading;
using RALVAVAN.Gzip;
using Xunit;

public class GzipTests
{
    [Fact]
    public void ZipThenUnzipRenamesTakenNamesAndWarnsOfExecutables()
    {
        string dir = TestPaths.NewFolder();
        string a = Path.Combine(dir, "a.txt"), run = Path.Combine(dir, "run.exe");
        File.WriteAllText(a, "alpha");
        // 20000 zero bytes give run.exe a known size to compare after unzip.
        File.WriteAllBytes(run, new byte[20000]);
        gZip zipper = new gZip();
        zipper.addFile(a);
        zipper.addFile(run);
        string archive = Path.Combine(dir, "reminders.gz");

        // zip returns the archive's length in bytes, which must match the file on disk.
        int size = zipper.zip(archive);

        Assert.Equal(new FileInfo(archive).Length, size);
        string target = Path.Combine(dir, "out");
        Directory.CreateDirectory(target);
        // A file already named a.txt in the target makes unzip store the entry as a(1).txt instead
        // of overwriting it.
        File.WriteAllText(Path.Combine(target, "a.txt"), "taken");
        string result = null;
        var boxes = Dialogs.CloseAll(() => result = new gZip().unzip(archive, target));
        // A null result means unzip finished without an error text.
        Assert.Null(result);
        Assert.Equal("taken", File.ReadAllText(Path.Combine(target, "a.txt")));
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a(1).txt")));
        Assert.Equal(20000, new FileInfo(Path.Combine(target, "run.exe")).Length);
        Assert.False(File.Exists(Path.Combine(target, "temp.dat")));
        // One of the closed message boxes must warn about the .exe entry.
        Assert.Contains(boxes, t => t.Contains("at least 1 executables file types (.exe)"));
    }

    [Fact]
    public void ZipOfNothingWritesNothing()
    {
        string archive = Path.Combine(TestPaths.NewFolder(), "empty.gz");
        // With no files added, zip returns 0 and creates no archive.
        Assert.Equal(0, new gZip().zip(archive));
        Assert.False(File.Exists(archive));
    }

    [Fact]
    public void ZipSkipsAMissingFileAndReturnsTheSizeOfWhatItWrote()
    {
        string dir = TestPaths.NewFolder();
        // The leading space is expected to be dropped from the stored name, since the size below
        // counts "spaced.txt" without it.
        string spaced = Path.Combine(dir, " spaced.txt");
        File.WriteAllText(spaced, "note");
        gZip zipper = new gZip();
        zipper.addFile(Path.Combine(dir, "missing.txt"));
        zipper.addFile(spaced);
        string archive = Path.Combine(dir, "some.gz");

        int size = zipper.zip(archive);

        // Only the existing file is stored: a 32-byte field, a 10-byte name, a 32-byte field and 4
        // content bytes make 78.
        Assert.Equal(32 + "spaced.txt".Length + 32 + 4, size);
        Assert.Equal(new FileInfo(archive).Length, size);
    }

    [Fact]
    public void UnzipOfATruncatedArchiveEndsWithAnError()
    {
        string dir = TestPaths.NewFolder();
        string archive = Path.Combine(dir, "cut.gz");
        using (FileStream fs = File.Create(archive))
        {
            WriteEntry(fs, "big.txt", new string('x', 20000));
            // Cutting 15000 of the 20000 content bytes leaves an entry that claims more data than
            // the file holds.
            fs.SetLength(fs.Length - 15000);
        }
        string result = "still running";
        // Unzip runs on a background thread, so a hang shows up as a failed 20-second Join rather
        // than a stalled run. IsBackground stops a stuck thread from keeping the process alive.
        Thread unzip = new Thread(() => result = new gZip().unzip(archive, Path.Combine(dir, "out")));
        unzip.IsBackground = true;
        unzip.Start();

        Assert.True(unzip.Join(20000), "unzip of a truncated archive does not end");
        // The returned text must be the default EndOfStreamException message.
        Assert.Equal(new EndOfStreamException().Message, result);
    }

    [Fact]
    public void UnzipRefusesANameOutsideTheFolder()
    {
        string dir = TestPaths.NewFolder();
        string archive = Path.Combine(dir, "evil.gz");
        using (FileStream fs = File.Create(archive))
        {
            // A name beginning with ../ would land outside the target folder.
            WriteEntry(fs, "../evil.txt", "x");
        }
        string target = Path.Combine(dir, "out");

        string result = new gZip().unzip(archive, target);

        Assert.Equal("Invalid file name in archive: ../evil.txt", result);
        Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
        // A relative target folder is refused with its own message.
        Assert.Equal("File Name is not Valid", new gZip().unzip(archive, "relative"));
    }

    static void WriteEntry(Stream s, string name, string content)
    {
        byte[] n = Encoding.UTF8.GetBytes(name), c = Encoding.UTF8.GetBytes(content);
        byte[] field = new byte[32];
        // The length goes in as decimal text, and the rest of the fresh 32-byte array stays zero.
        Encoding.UTF8.GetBytes(n.Length.ToString()).CopyTo(field, 0);
        s.Write(field, 0, 32);
        s.Write(n, 0, n.Length);
        field = new byte[32];
        Encoding.UTF8.GetBytes(c.Length.ToString()).CopyTo(field, 0);
        s.Write(field, 0, 32);
        s.Write(c, 0, c.Length);
    }
}
