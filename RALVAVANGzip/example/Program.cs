using System;

namespace RALVAVAN.Gzip
{
    /// <summary>
    /// Example: "zip archive file..." packs the files into the archive and prints what zip
    /// returns (the archive's size, 0 on failure); "unzip archive folder" unpacks it into the
    /// folder and prints unzip's answer (null is success).
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            gZip archive = new gZip();
            if (args.Length >= 3 && args[0] == "zip")
            {
                for (int i = 2; i < args.Length; i++)
                {
                    archive.addFile(args[i]);
                }
                Console.WriteLine("zip: " + archive.zip(args[1]));
                return 0;
            }
            if (args.Length == 3 && args[0] == "unzip")
            {
                string answer = archive.unzip(args[1], args[2]);
                Console.WriteLine("unzip: " + (answer == null ? "null" : answer));
                return answer == null ? 0 : 1;
            }
            Console.WriteLine("Usage: GzipExample.exe zip <archive> <file>... | unzip <archive> <folder>");
            return 1;
        }
    }
}
