/*
 * Builds FILEGROUPDESCRIPTORW streams by hand and reads them back with
 * FileGroupDescriptor.getFileDescriptors, checking names, sizes, flags and that reading stops
 * exactly at the stream's end. A count larger than the entries written, or a stream too short even
 * for the count, must throw ApplicationException.
 */
using System;
using System.IO;
using System.Text;
using FileDescriptors;
using Xunit;

public class FileDescriptorTests
{
    [Fact]
    public void ReadsEachDescriptorOfAStream()
    {
        MemoryStream stream = Descriptors(2, "mail.txt", "picture.jpg");

        FileDescriptor[] result = FileGroupDescriptor.getFileDescriptors(stream);

        Assert.Equal(2, result.Length);
        Assert.Equal("mail.txt", result[0].fileName);
        Assert.Equal(0u, result[0].fileSizeHigh);
        Assert.Equal(1000u, result[0].fileSizeLow);
        Assert.Equal("picture.jpg", result[1].fileName);
        Assert.Equal(1u, result[1].fileSizeHigh);
        Assert.Equal(1001u, result[1].fileSizeLow);
        Assert.Equal(0x40u, result[1].flags);
        // Reading both entries must consume every byte of the stream.
        Assert.Equal(stream.Length, stream.Position);
    }

    [Fact]
    public void AShortStreamThrows()
    {
        // Claims two descriptors but writes only one.
        MemoryStream stream = Descriptors(2, "only.txt");

        var e = Assert.Throws<ApplicationException>(() => FileGroupDescriptor.getFileDescriptors(stream));
        Assert.Equal("Could not read 2 file descriptors from the memory stream.", e.Message);
        // Three bytes cannot even hold the four-byte count.
        Assert.Throws<ApplicationException>(() => FileGroupDescriptor.getFileDescriptors(new MemoryStream(new byte[3])));
    }

    // A FILEGROUPDESCRIPTORW stream: the count, then one 592-byte entry a name, the i-th with
    // size high i and size low 1000 + i.
    static MemoryStream Descriptors(uint count, params string[] names)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter w = new BinaryWriter(stream);
        w.Write(count);
        for (uint i = 0; i < names.Length; i++)
        {
            WriteDescriptor(w, names[i], i, 1000 + i);
        }
        stream.Position = 0;
        return stream;
    }

    static void WriteDescriptor(BinaryWriter w, string name, uint sizeHigh, uint sizeLow)
    {
        w.Write(0x40u);            // flags
        w.Write(new byte[16]);     // clsid
        w.Write(new byte[16]);     // size, point
        w.Write(0x80u);            // attributes
        w.Write(new byte[24]);     // three file times
        w.Write(sizeHigh);
        w.Write(sizeLow);
        // The name field is 520 bytes, 260 UTF-16 characters zero-filled after the name;
        // 4+16+16+4+24+4+4+520 gives 592 bytes per entry.
        byte[] path = new byte[520];
        Encoding.Unicode.GetBytes(name).CopyTo(path, 0);
        w.Write(path);
    }
}
