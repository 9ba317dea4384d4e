// Stand-in for Microsoft Word's interop (Microsoft.Office.Interop.Word): Word is a host program
// that is not on this platform. Only the members DocumentToImage (001) calls: opening reads the
// file, SaveAs writes a plain HTML page of its text (the one format the caller asks for).
using System.IO;

namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel
    {
        wdAlertsNone
    }

    public enum WdSaveFormat
    {
        wdFormatHTML
    }

    public class ApplicationClass
    {
        private Documents documents = new Documents();

        public WdAlertLevel DisplayAlerts { get; set; }

        public Documents Documents
        {
            get { return documents; }
        }

        public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
        }
    }

    public class Documents
    {
        public Document OpenOld(ref object fileName, ref object option2, ref object option3, ref object option4,
            ref object option5, ref object option6, ref object option7, ref object option8, ref object option9,
            ref object option10)
        {
            return new Document((string)fileName);
        }
    }

    public class Document
    {
        private string fileName;
        private string text;

        internal Document(string fileName)
        {
            this.fileName = fileName;
            text = File.ReadAllText(fileName);
        }

        public void Activate()
        {
        }

        public void SaveAs(ref object fileName, ref object fileFormat, ref object option3, ref object option4,
            ref object option5, ref object option6, ref object option7, ref object option8, ref object option9,
            ref object option10, ref object option11, ref object encoding, ref object option13,
            ref object option14, ref object option15, ref object option16)
        {
            HtmlPage.Write((string)fileName, this.fileName, text);
        }

        public void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
        }
    }
}
