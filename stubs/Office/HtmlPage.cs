// Part of the Office stand-in: the plain HTML page that the Word and Excel stand-ins save.
using System.IO;
using System.Net;
using System.Text;

namespace Microsoft.Office
{
    internal static class HtmlPage
    {
        /// <summary>
        /// Writes the text of the opened file as one preformatted block, titled with its name.
        /// </summary>
        public static void Write(string path, string sourceFile, string text)
        {
            File.WriteAllText(path, "<html><head><meta charset=\"utf-8\"><title>"
                + WebUtility.HtmlEncode(Path.GetFileName(sourceFile)) + "</title></head><body><pre>"
                + WebUtility.HtmlEncode(text) + "</pre></body></html>", Encoding.UTF8);
        }
    }
}
