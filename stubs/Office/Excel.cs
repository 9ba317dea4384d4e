// Stand-in for Microsoft Excel's interop (Microsoft.Office.Interop.Excel): Excel is a host program
// that is not on this platform. Only the members DocumentToImage (001) calls: opening reads the
// file, SaveAs writes a plain HTML page of its text (the one format the caller asks for). It is
// no COM object, so Marshal.ReleaseComObject refuses it.
using System.IO;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform
    {
        xlWindows
    }

    public enum XlFileFormat
    {
        xlHtml
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange
    }

    public class ApplicationClass
    {
        private Workbooks workbooks = new Workbooks();

        public bool DisplayAlerts { get; set; }

        public Workbooks Workbooks
        {
            get { return workbooks; }
        }

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Open(string fileName, params object[] options)
        {
            return new Workbook(fileName);
        }
    }

    public class Workbook
    {
        private string fileName;
        private string text;

        internal Workbook(string fileName)
        {
            this.fileName = fileName;
            text = File.ReadAllText(fileName);
        }

        public void SaveAs(object fileName, XlFileFormat fileFormat, params object[] options)
        {
            HtmlPage.Write((string)fileName, this.fileName, text);
        }

        public void Close(params object[] options)
        {
        }
    }
}
