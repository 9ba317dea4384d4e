using System;
using System.Threading;

namespace WebThumbnailLib
{
    /// <summary>
    /// Example: asks the manager for the previews of the files and web addresses on the command
    /// line (a .doc, a .ppt and a web address) and prints each request's end.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: WebThumbnailExample.exe C:\\path\\file.doc C:\\path\\file.ppt http://address/");
                return 1;
            }
            WebThumbnailManager manager = new WebThumbnailManager();
            manager.RequestEnded += delegate(object sender, WebThumbnailEventArgs e)
            {
                Console.WriteLine("RequestEnded: " + e.Url + " -> " + e.Thumbnail);
            };
            foreach (string address in args)
            {
                manager.Add(address);
            }
            // A page that never finishes loading leaves its request open: stop waiting after 10 s.
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (manager.FinishedRequests < args.Length && DateTime.Now < deadline)
            {
                Thread.Sleep(100);
            }
            if (manager.FinishedRequests < args.Length)
            {
                Console.WriteLine("Requests still open after 10 s; stopping them.");
                manager.StopThread();
            }
            Console.WriteLine("Finished requests: " + manager.FinishedRequests);
            return 0;
        }
    }
}
