// Stand-in for the RALVAVAN server's listing web service ("RALVAVAN lorreLix Web Services
// Listing", enumDb/Service.asmx on port 10123), which is not in this repository. It answers
// GET /enumDb/Service.asmx/info with the engines of the listing file it is given, read anew on
// each request: one line an engine, "engine<TAB>database prefix<TAB>connection string".
// A missing file gives an error answer, as a failing service would.
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace ListingService
{
    public class webList
    {
        public string engine;
        public string prefix;
        public string connection;
    }

    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: ListingService.exe <listing file> [port]");
                return;
            }
            string port = args.Length > 1 ? args[1] : "10123";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("Listing service on http://localhost:" + port + "/enumDb/Service.asmx, file " + args[0]);
            XmlSerializer serializer = new XmlSerializer(typeof(webList[]), new XmlRootAttribute("ArrayOfWebList"));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    if (!context.Request.Url.AbsolutePath.Equals("/enumDb/Service.asmx/info", StringComparison.OrdinalIgnoreCase))
                    {
                        context.Response.StatusCode = 404;
                        continue;
                    }
                    string[] lines = File.ReadAllLines(args[0]);
                    webList[] info = Array.ConvertAll(Array.FindAll(lines, l => l.Trim().Length > 0), l =>
                    {
                        string[] f = l.Split('\t');
                        return new webList { engine = f[0], prefix = f[1], connection = f[2] };
                    });
                    MemoryStream body = new MemoryStream();
                    serializer.Serialize(body, info);
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(body.ToArray(), 0, (int)body.Length);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    Console.WriteLine(ex.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }
    }
}
