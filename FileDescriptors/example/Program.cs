using System;
using System.IO;

namespace FileDescriptors
{
    /// <summary>
    /// Example: reads a FILEGROUPDESCRIPTORW stream (as Windows puts on the clipboard when mail
    /// attachments are dragged) from the file named on the command line and prints each
    /// descriptor's file name and size.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: FileDescriptorsExample.exe <descriptor file>");
                return 1;
            }
            try
            {
                FileDescriptor[] descriptors = FileGroupDescriptor.getFileDescriptors(new MemoryStream(File.ReadAllBytes(args[0])));
                foreach (FileDescriptor descriptor in descriptors)
                {
                    Console.WriteLine(descriptor.fileName + ": " + (((ulong)descriptor.fileSizeHigh << 32) | descriptor.fileSizeLow) + " bytes");
                }
            }
            catch (ApplicationException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            return 0;
        }
    }
}
